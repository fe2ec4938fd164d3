/*
 * Builds the endpoint URLs for a quality report cockpit and sends a QualityReportData there as
 * JSON with an HTTP PUT through WebClient. It returns the response body as a string. It also lists
 * the known process step names and maps short codes to those names.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace EvraFen.QualityReports
{
    public class QualityReportWebService
    {
        /// <summary>
        /// The sub-paths below are joined to a base URL by plain concatenation. A base ending in
        /// "/" therefore gives a double slash before "API" or "Tools".
        /// </summary>
        public static string DefaultSpcInfoBaseUrl => "https://spcinfo.example";
        public static string DefaultSpcInfoQualityReportWebServiceSubUrl => "/API/QualityReportCockpit/AddReport";
        public static string DefaultSpcInfoUrlToOpenQualityReportCockpit => "/Tools/QualityReportCockpit";

        public static string GetQualityReportWebServiceUrl()
        {
            return GetQualityReportWebServiceUrl(DefaultSpcInfoBaseUrl);
        }

        public static string GetQualityReportWebServiceUrl(string baseUrl)
        {
            return baseUrl + DefaultSpcInfoQualityReportWebServiceSubUrl;
        }

        public static string GetUrlToOpenQualityReportCockpit(string qualityReportGuid)
        {
            return GetUrlToOpenQualityReportCockpit(DefaultSpcInfoBaseUrl, qualityReportGuid);
        }

        public static string GetUrlToOpenQualityReportCockpit(string baseUrl, string qualityReportGuid)
        {
            // A null or blank GUID gives the bare cockpit URL. Any other GUID is appended as the
            // CachedQualityReportGuid query value without URL encoding.
            return baseUrl + DefaultSpcInfoUrlToOpenQualityReportCockpit + (string.IsNullOrWhiteSpace(qualityReportGuid) ? string.Empty : $"?CachedQualityReportGuid={qualityReportGuid}");
        }

        /// <summary>
        /// Recomputed on each read from the default base URL and the add-report sub-path.
        /// </summary>
        public static string DefaultSpcInfoUrl => GetQualityReportWebServiceUrl(DefaultSpcInfoBaseUrl);

        /// <summary>
        /// Uses the default add-report URL unless the string constructor or the setter replaces it.
        /// </summary>
        public string Url { get; set; } = DefaultSpcInfoUrl;

        public QualityReportWebService()
        {
        }

        public QualityReportWebService(string url)
        {
            Url = url;
        }

        /// <summary>
        /// Serializes the report with Newtonsoft's default settings and encodes the JSON as UTF-8.
        /// The request sends the current user's default credentials. WebClient.UploadData throws
        /// WebException when the request fails or the server returns an error status.
        /// </summary>
        public string SendQualityReport(QualityReportData qualityReport)
        {
            string jsonData = JsonConvert.SerializeObject(qualityReport);
            byte[] data = Encoding.UTF8.GetBytes(jsonData);

            WebClient webClient = new WebClient
            {
                UseDefaultCredentials = true,
                Headers = { { "Content-Type", "application/json" } }
            };

            byte[] result = webClient.UploadData(Url, "PUT", data);
            // The response bytes are decoded with Encoding.Default.
            string stringResult = Encoding.Default.GetString(result);

            return stringResult;
        }

        /// <summary>
        /// Returns a new list on every call, so callers may change it freely. Every name that
        /// TranslateProcessStep can produce from a code appears in this list.
        /// </summary>
        public static List<string> GetProcessSteps()
        {
            return new List<string>
            {
                "Wareneingangsprüfung",
                "Auftragsbereitstellung",
                "Montage",
                "Inbetriebnahme",
                "Referenzmessung",
                "Detektorprüfung",
                "Gitter-Justierung",
                "Justierung",
                "Endprüfung",
                "Hera-Prüfung",
                "Applikationslabor",
                "Verpackungsvorgang",
                "Anlagenaufbau beim Kunden",
                "Fertigungsverwaltung",
                "RMA-Prüfung"
            };
        }

        /// <summary>
        /// Null or blank input comes back unchanged, and so does any unrecognised value. Matching
        /// ignores case through ToUpper, so "endpruefung" gives "Endprüfung" while "Montage" is
        /// returned as is.
        /// </summary>
        public static string TranslateProcessStep(string processStep)
        {
            if (string.IsNullOrWhiteSpace(processStep))
            {
                return processStep;
            }

            switch (processStep.ToUpper())
            {
                case "REFERENZ":
                    return "Referenzmessung";
                case "DETEKTOR":
                    return "Detektorprüfung";
                case "GITTERJUSTIERUNG":
                    return "Gitter-Justierung";
                case "JUSTIERUNG":
                    return "Justierung";
                case "ENDPRUEFUNG":
                    return "Endprüfung";
                case "RMA":
                    return "RMA-Prüfung";
                default:
                    return processStep;
            }
        }
    }
}
