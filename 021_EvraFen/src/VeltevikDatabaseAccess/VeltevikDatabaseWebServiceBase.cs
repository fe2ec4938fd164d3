/*
 * Builds a request URL from a table name and a column list, downloads the result as JSON, and
 * deserializes it into a list of the caller's row type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using EvraFen.Utilities;

namespace EvraFen.VeltevikDatabaseAccess
{
    public abstract class VeltevikDatabaseWebServiceBase
    {
        private string _urlTemplate = "https://dataservice.example/Database/{Database}/YOUR_ACCESS_KEY?Columns={Columns}";

        protected List<TResultType> LoadData<TResultType>(string database, List<string> columns)
        {
            // Column names are passed to ListExtensions with a comma separator and inserted into
            // the URL as given.
            var url = _urlTemplate.Replace("{Database}", database).Replace("{Columns}",  ListExtensions.CreateCharacterSeparatedString(columns, null, ","));
            // Sends the current user's default credentials with the request.
            var webClient = new WebClient { UseDefaultCredentials = true };
            // This call blocks until the download finishes and throws WebException when the
            // request fails.
            string jsonString = webClient.DownloadString(url);
            var sapData = JsonConvert.DeserializeObject<List<TResultType>>(jsonString);
            return sapData;
        }

    }
}
