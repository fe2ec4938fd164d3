/*
 * Loads the quality-data stores for a device type and material number, optionally narrowed by
 * serial number, or a single store for a given date, and saves a store back.
 */
using System;
using System.Collections.Generic;

namespace EvraFen.QualityData
{
	public interface IQualityDataService
	{
		IQualityDataStore LoadQualityDataStore(DeviceType deviceType, string materialNumber, string serialNumber, DateTime date);

		List<IQualityDataStore> LoadQualityDataStores(DeviceType deviceType, string materialNumber);

		List<IQualityDataStore> LoadQualityDataStores(DeviceType deviceType, string materialNumber, string serialNumber);

		void SaveQualityDataStore(IQualityDataStore qualityDataStore);
	}
}
