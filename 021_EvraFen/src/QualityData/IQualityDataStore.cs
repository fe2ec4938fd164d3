/*
 * Read-only view of one device test record. It is identified by device type, material and serial
 * number and date, and it names the order, operator, computer and versions involved. It also
 * carries an overall status and lists of comments, components, equipment and test data.
 * GetTestResult picks one result by its test identifier and result identifier.
 */
using System;
using System.Collections.Generic;

namespace EvraFen.QualityData
{
	public interface IQualityDataStore
	{
		//Initialization

		DeviceType DeviceType { get; }

		//QV IQI

		string QvId { get; }

		string MaterialNumber { get; }

		string SerialNumber { get; }

		DateTime Date { get; }

		string Order { get; }

		string Operator { get; }

		string Computer { get; }

		string DriverVersion { get; }

		string MacroVersion { get; }

		string SpecVersion { get; }

		string ClearName { get; }

		string ClearNameDescription { get; }

		string Configuration { get; }

		string ApplicationMode { get; }

		TestStatus Status { get; }

		List<ITestComment> CommentsList { get; }

		List<ITestComponent> ComponentsList { get; }

		List<ITestEquipment> EquipmentsList { get; }

		List<ITestData> TestDataList { get; }

		ITestResult GetTestResult(string testIdentifier, string resultIdentifier);
	}
}
