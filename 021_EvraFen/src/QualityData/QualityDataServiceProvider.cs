/*
 * Offers static factory methods for quality data services. GetQualityDataFileService returns a new
 * QualityDataFileService on every call, so callers never share an instance.
 */
using System;
using EvraFen.Gemini;
using EvraFen.QualityData.Services;

namespace EvraFen.QualityData
{
    public abstract class QualityDataServiceProvider
    {
        public static IQualityDataFileService GetQualityDataFileService()
        {
            return new QualityDataFileService();
        }

        public static IQualityDataDatabaseService GetQualityDataDatabaseService()
        {
            throw new NotSupportedException("This will be implemented soon. Ask AB for more information.");
        }
    }
}
