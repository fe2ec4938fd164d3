/*
 * Keeps a product's firmware descriptor values and packs a product definition into an .fwx archive
 * with an MD5 signature file. DescriptorStore holds name-keyed Descriptor entries that round-trip
 * through XML via Load and Save, gives typed getters and setters for fixed keys, and sorts CAN
 * addresses into types by numeric range. ProductType gathers a configuration file and ordered
 * ProductStep files under RootPath. CreateMd5Hash must run before PackProductToFwx, because the
 * hash it stores is what goes into the .sign file. CheckCfgPropertiesConsistency loads the
 * descriptor file of the one module step and compares it with the configuration's fields.
 * ProductTypeStore indexes ProductType instances by NameInProductStore.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using CALREFEN.Common.Constants;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.Spectrometer.Centaurus.UpdateService
{
	/// <summary>
	/// Plain holder for one unit's MAC parts, MAC index, IP address, serial number, CAN address and
	/// property set; it has no behaviour of its own.
	/// </summary>
	public class ModuleValuesToPreserve
	{
		public ushort MacHighBytes;
		public uint MacLowBytes;
		public ushort MacAddrIndex;
		public uint IpAddress;
		public string SerialNo;
		public byte canAddress;
		public PropertyCollection Properties;
	}

	/// <summary>
	/// XML-serialized descriptor file: header attributes plus a list of Descriptor entries keyed by
	/// Name, read and changed through the key-specific accessors below.
	/// </summary>
	[Serializable]
	public class DescriptorStore
	{
		#region Properties
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public DateTime SaveTime { get; set; }

		[XmlAttribute]
		public string SavedByUser { get; set; }

		[XmlAttribute]
		public string SavedOnComputer { get; set; }

		[XmlAttribute]
		public int Version { get; set; }

		/// <summary>
		/// Keyed by Descriptor.Name, so every lookup below is by key, and AddItem rejects a second
		/// entry with the same name.
		/// </summary>
		[XmlArray("DescriptorList")]
		[XmlArrayItem("Descriptor")]
		public KeyedDescriptorList ListDescriptor = new KeyedDescriptorList();

		/// <summary>
		/// Not serialized itself; it is a view over ListDescriptor, copying Name, Value,
		/// DisplayName and Category in both directions.
		/// </summary>
		[XmlIgnore]
		public PropertyCollection Properties
		{
			get
			{
				// A new collection and new Property objects are built on every read, so editing
				// the result does not change the store until it is assigned back.
				var propertyCollection = new PropertyCollection();
				foreach (var descriptor in ListDescriptor)
				{
					var property = new Property(descriptor.Name, descriptor.Value)
					{ DisplayName = descriptor.DisplayName, Category = descriptor.Category };
					propertyCollection.Add(property);
				}
				return propertyCollection;
			}
			set
			{
				// Assignment replaces the whole list; a null value leaves it empty, and a
				// duplicate name makes AddItem throw partway through, leaving only the entries
				// added so far.
				ResetValues();
				if (value != null)
				{
					foreach (var p in value)
					{
						AddItem(new Descriptor { Name = p.Name, DisplayName = p.DisplayName, Value = p.Value, Category = p.Category });
					}
				}
			}
		}

		#endregion
		#region Constants

		/// <summary>
		/// Descriptor names used as keys into ListDescriptor; a getter finds a value only when an
		/// entry with exactly this name exists.
		/// </summary>
		public static string KeyProductName = "[D:1:1]";
		public static string KeyValidAppExists = "[D:1:16]";
		public static string KeyStartApplication = "[D:1:17]";
		public static string KeySerialNo = "[D:1:18]";
		public static string KeyElectronicRevision = "[D:1:19]";
		public static string KeyFirmwareBundleVersion = "[D:1:20]";
		public static string KeyProductRevision = "[D:1:23]";
		public static string KeySapNo = "[D:1:26]";
		public static string KeyFirmwareBundleInfo = "[D:1:27]";

		public static string KeyMacAddrLow = "[D:5376:21]";
		public static string KeyMacAddrHigh = "[D:5376:22]";
		public static string KeyIpAddr = "[D:5376:18]";
		public static string KeyPcbSerialNo = "[P:17:35]";

		[XmlIgnore]
		public const ushort MacAddrHighBase = 0x20;
		[XmlIgnore]
		public const uint MacAddrLowBase = 0x0DFB0000;

		#endregion
		#region Functions Access to Hardcoded Entries

		public void RemoveStartValidAppEntries()
		{
			DeleteItem(KeyValidAppExists);
			DeleteItem(KeyStartApplication);
		}

		public void RemoveProductRevisionEntry()
		{
			DeleteItem(KeyProductRevision);
		}

		/// <summary>
		/// Builds the low part by OR-ing the index into MacAddrLowBase (index 5 gives 0x0DFB0005)
		/// and sets the high part to MacAddrHighBase. Missing entries are not created.
		/// </summary>
		public void SetMacAddress(ushort macAddrIndex)
		{
			uint macAddrLow = MacAddrLowBase | macAddrIndex;

			var item1 = GetItem(KeyMacAddrLow);
			if (item1 != null) item1.Value = macAddrLow;
			var item2 = GetItem(KeyMacAddrHigh);
			if (item2 != null) item2.Value = MacAddrHighBase;
		}

		/// <summary>
		/// Writes both parts as given, and only into entries that already exist.
		/// </summary>
		public void SetMacAddress(ushort macAddrHigh, uint macAddrLow)
		{
			var item1 = GetItem(KeyMacAddrLow);
			if (item1 != null) item1.Value = macAddrLow;
			var item2 = GetItem(KeyMacAddrHigh);
			if (item2 != null) item2.Value = macAddrHigh;
		}

		/// <summary>
		/// Inverse of SetMacAddress(index): keeps the low 16 bits of the low part, so 0x0DFB0005
		/// gives 5. Returns 0 when the entry is missing.
		/// </summary>
		public ushort GetMacAddressIndex()
		{
			ushort macIndex = 0;

			var item1 = GetItem(KeyMacAddrLow);
			if (item1 != null) macIndex = (ushort)((uint)item1.Value & 0xFFFF);

			return macIndex;
		}

		/// <summary>
		/// Missing entries produce 0 for that part instead of an error.
		/// </summary>
		public void GetMacAddress(out ushort macAddrHigh, out uint macAddrLow)
		{
			var item1 = GetItem(KeyMacAddrLow);
			macAddrLow = item1 != null ? (uint)item1.Value : (uint)0x0000000;

			var item2 = GetItem(KeyMacAddrHigh);
			macAddrHigh = item2 != null ? (ushort)item2.Value : (ushort)0x0000;
		}

		/// <summary>
		/// Unlike the MAC and IP setters, this one creates the entry when it is absent.
		/// </summary>
		public void SetSerialNo(string no)
		{
			string key = KeySerialNo;
			var item = GetItem(key);
			if (item == null)
			{
				// if key does not exist yet, create it!
				item = new Descriptor
				{
					Name = key
				};
				AddItem(item);
			}

			item.Value = no;
		}

		public string GetSerialNo()
		{
			var item = GetItem(KeySerialNo);
			if (item == null)
			{
				return string.Empty;
			}

			// Leading '0' and '-' characters are stripped, so "00-1234" becomes "1234".
			return Convert.ToString(item.Value).TrimStart(new char[] { '0', '-' });
		}

		public void SetPcbSerialNo(string no)
		{
			string key = KeyPcbSerialNo;
			var item = GetItem(key);
			if (item == null)
			{
				// if key does not exist yet, create it!
				item = new Descriptor
				{
					Name = KeyPcbSerialNo
				};
				AddItem(item);
			}

			item.Value = no;
		}

		/// <summary>
		/// Has no effect when the IP entry does not exist yet.
		/// </summary>
		public void SetIpAddress(uint ipAddress)
		{
			var item = GetItem(KeyIpAddr);
			if (item != null) item.Value = ipAddress;
		}

		public uint GetIpAddress()
		{
			var item = GetItem(KeyIpAddr);
			if (item == null)
			{
				return 0;
			}

			return Convert.ToUInt32(item.Value);
		}

		public string GetSapNo(out string key)
		{
			var item = GetItem(KeySapNo);
			key = KeySapNo;
			if (item == null)
			{
				return string.Empty;
			}

			return Convert.ToString(item.Value).TrimStart(new char[] { '0', '-' });
		}

		public string GetProductName(out string key)
		{
			var item = GetItem(KeyProductName);
			key = KeyProductName;
			if (item == null)
			{
				return string.Empty;
			}

			return Convert.ToString(item.Value).Trim();
		}

		/// <summary>
		/// A missing entry counts as version 1, so a configuration value of 1 still matches a
		/// descriptor file without this key.
		/// </summary>
		public uint GetFirmwareBundleVersion(out string key)
		{
			var item = GetItem(KeyFirmwareBundleVersion);
			key = KeyFirmwareBundleVersion;
			if (item == null)
			{
				return 1;
			}

			return Convert.ToUInt32(item.Value);
		}

		public string GetFirmwareBundleInfo(out string key)
		{
			var item = GetItem(KeyFirmwareBundleInfo);
			key = KeyFirmwareBundleInfo;
			if (item == null)
			{
				return string.Empty;
			}

			return Convert.ToString(item.Value).Trim();
		}

		/// <summary>
		/// Missing entry defaults to 1, the same as GetFirmwareBundleVersion.
		/// </summary>
		public uint GetElectronicRevision(out string key)
		{
			var item = GetItem(KeyElectronicRevision);
			key = KeyElectronicRevision;
			if (item == null)
			{
				return 1;
			}

			return Convert.ToUInt32(item.Value);
		}

		#endregion
		#region Helper Functions

		public static uint ConvertIpStringToIpNumber(string ipString)
		{
			if (!IPAddress.TryParse(ipString, out var ipAddress))
			{
				throw new ArgumentException("Invalid IPAddress.");
			}

			var bytes = ipAddress.GetAddressBytes();

			return 0 + ((uint)bytes[3]) + ((uint)bytes[2] << 8) + ((uint)bytes[1] << 16) + ((uint)bytes[0] << 24);
		}

		// Filter the properties for not editable parameters like unique identifiers
		public PropertyCollection FilterStore(Dictionary<string, bool> entriesToExclude, FirmwareUpdateMode mode)
		{
			// A null or empty exclude list returns the unfiltered properties.
			if (entriesToExclude == null || entriesToExclude.Count == 0) { return Properties; }

			var filteredProperties = new PropertyCollection();
			// A property missing from the dictionary is always kept. A listed one is kept only
			// when its flag is true and mode is not Update; a false flag always drops it.
			foreach (var desc in Properties)
			{
				// filter all entries marked in the exclude list and not in update mode, add all entries not listed
				if (!entriesToExclude.ContainsKey(desc.Name) || (entriesToExclude[desc.Name] && mode != FirmwareUpdateMode.Update))
				{
					filteredProperties.Add(desc);
				}
			}

			return filteredProperties;
		}
		#endregion

		#region Functions CAN Addressing

		/// <summary>
		/// The range checks below are disjoint and inclusive; 0–31, 160–191 and 240–255 belong to
		/// none of them.
		/// </summary>
		public static bool IsDevice(byte address)
		{
			// device addresses: 32 .. 111
			if (address < 32)
			{
				return false;
			}

			if (address > 111)
			{
				return false;
			}

			return true;
		}

		public static bool IsRouter(byte address)
		{
			// router addresses: 112 .. 127
			if (address < 112)
			{
				return false;
			}

			if (address > 127)
			{
				return false;
			}

			return true;
		}

		public static bool IsModule(byte address)
		{
			// module addresses: 128 .. 143
			if (address < 128)
			{
				return false;
			}

			if (address > 143)
			{
				return false;
			}

			return true;
		}

		public static bool IsDistance(byte address)
		{
			// distance addresses: 144 .. 159
			if (address < 144)
			{
				return false;
			}

			if (address > 159)
			{
				return false;
			}

			return true;
		}

		public static bool IsLamp(byte address)
		{
			// lamp addresses: 192 .. 199
			if (address < 192)
			{
				return false;
			}

			if (address > 199)
			{
				return false;
			}

			return true;
		}

		public static bool IsPeltier(byte address)
		{
			// peltier addresses: 200 .. 207
			if (address < 200)
			{
				return false;
			}

			if (address > 207)
			{
				return false;
			}

			return true;
		}

		public static bool IsMultiplexer(byte address)
		{
			// multiplexer addresses: 208 .. 223
			if (address < 208)
			{
				return false;
			}

			if (address > 223)
			{
				return false;
			}

			return true;
		}

		public static bool IsIoModule(byte address)
		{
			// I/O module addresses: 224 .. 239
			if (address < 224)
			{
				return false;
			}

			if (address > 239)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The ranges do not overlap, so the order of the checks does not change the result;
		/// addresses outside every range give "???".
		/// </summary>
		public static string AddressType(byte address)
		{
			string type;
			if (IsDevice(address))
			{
				type = "Geräte (ePC; CZcanServer)";
			}
			else if (IsRouter(address))
			{
				type = "Router/Konverter/Adapter";
			}
			else if (IsModule(address))
			{
				type = "Spektrometer Interface / Modul";
			}
			else if (IsLamp(address))
			{
				type = "Lampe";
			}
			else if (IsPeltier(address))
			{
				type = "Peltier";
			}
			else if (IsMultiplexer(address))
			{
				type = "Multiplexer / Motor";
			}
			else if (IsIoModule(address))
			{
				type = "I/O-Module";
			}
			else if (IsDistance(address))
			{
				type = "Distance";
			}
			else
			{
				type = "???";
			}

			return type;
		}

		/// <summary>
		/// Compares type labels case-insensitively, so two addresses that both fall outside every
		/// range also count as matching.
		/// </summary>
		public static bool AddressTypesMatching(byte address1, byte address2)
		{
			return string.Compare(AddressType(address1), AddressType(address2), true) == 0;
		}

		#endregion

		#region Functions File Handling

		/// <summary>
		/// Built once on first use. The extra type lets Value hold NamedByteData objects when
		/// reading and writing.
		/// </summary>
		private static Lazy<XmlSerializer> Serializer { get; } = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(DescriptorStore), new Type[] { typeof(NamedByteData) }));

		/// <summary>
		/// Returns null when the file's root element deserializes to some other type; a missing
		/// file or malformed XML throws.
		/// </summary>
		public static DescriptorStore Load(string path)
		{
			XmlSerializer s = Serializer.Value;

			using (FileStream inFile = CalrefenFile.OpenRead(path))
			{
				// One shared serializer instance is used, and every Deserialize and Serialize call
				// runs under this lock.
				lock (s)
				{
					return s.Deserialize(inFile) as DescriptorStore;
				}
			}
		}

		/// <summary>
		/// The store's SaveTime, SavedByUser, SavedOnComputer and Version are overwritten before
		/// writing, so the caller's object is changed too.
		/// </summary>
		public static void Save(DescriptorStore store, string path)
		{
			store.SaveTime = CalrefenDateTime.Now;
			store.SavedByUser = Environment.UserName;
			store.SavedOnComputer = Environment.MachineName;
			store.Version = 1;

			XmlSerializer s = Serializer.Value;

			using (FileStream outFile = CalrefenFile.Create(path))
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				// Entitizing newlines keeps line breaks inside values intact when the file is read
				// back.
				settings.NewLineHandling = NewLineHandling.Entitize;
				settings.Encoding = Encoding.UTF8;
				using (XmlWriter writer = XmlWriter.Create(outFile, settings))
				{
					lock (s)
					{
						s.Serialize(writer, store);
					}
				}
			}
		}
		#endregion

		#region Keyed Descriptors List Helper Functions

		private void ResetValues()
		{
			ListDescriptor.Clear();
		}

		/// <summary>
		/// Both checks run before the insert, so a failed add leaves the list unchanged.
		/// </summary>
		private void AddItem(Descriptor item)
		{
			if (string.IsNullOrEmpty(item.Name))
			{
				throw new ArgumentException("empty key not allowed");
			}

			if (ListDescriptor.Contains(item.Name))
			{
				throw new System.Data.DuplicateNameException(string.Format("Key '{0}' already included", item.Name));
			}

			ListDescriptor.Add(item);
		}

		/// <summary>
		/// Returns null instead of throwing for an unknown key; every accessor above relies on
		/// this.
		/// </summary>
		private Descriptor GetItem(string key)
		{
			if (ListDescriptor.Contains(key))
			{
				return ListDescriptor[key];
			}

			return null;
		}

		/// <summary>
		/// An unknown key is silently ignored.
		/// </summary>
		private void DeleteItem(string key)
		{
			if (ListDescriptor.Contains(key))
			{
				ListDescriptor.Remove(ListDescriptor[key]);
			}
		}

		private void UpdateItem(Descriptor item)
		{
			if (!ListDescriptor.Contains(item.Name))
			{
				AddItem(item);
				return;
			}

			ListDescriptor[item.Name].Value = item.Value;
		}
		#endregion
	}

	[Serializable]
	public class Descriptor
	{
		#region Properties
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string DisplayName { get; set; }

		[XmlElement]
		public string Category { get; set; }

		[XmlElement]
		public object Value { get; set; }
		#endregion
	}

	/// <summary>
	/// Derives each item's key from Descriptor.Name, which is what enables Contains(string) and the
	/// string indexer.
	/// </summary>
	[Serializable]
	public class KeyedDescriptorList : KeyedCollection<string, Descriptor>
	{
		#region KeyedCollection
		protected override string GetKeyForItem(Descriptor item)
		{
			return item.Name;
		}
		#endregion
	}

	/// <summary>
	/// Registry of product types by NameInProductStore; NameList returns the names sorted.
	/// </summary>
	public class ProductTypeStore
	{
		private Dictionary<string, ProductType> _listProductType = new Dictionary<string, ProductType>();

		#region Status Access Functions

		public List<string> NameList()
		{
			var nameList = new List<string>();
			foreach (var item in _listProductType)
			{
				nameList.Add(item.Key);
			}

			nameList.Sort();
			return nameList;
		}

		#endregion

		#region List Functions

		/// <summary>
		/// Deletes each registered product's RootPath directory from disk before clearing the
		/// registry.
		/// </summary>
		public void Reset()
		{
			foreach (var name in NameList())
			{
				FileSystemUtility.DeleteCompleteDirectory(GetItem(name).RootPath, true);
			}

			_listProductType.Clear();
		}

		/// <summary>
		/// Entries with an empty name are ignored, and an entry whose name is already present
		/// replaces the old one.
		/// </summary>
		public void AddItem(ProductType entry)
		{
			if (string.IsNullOrEmpty(entry.NameInProductStore))
			{
				return;
			}

			if (_listProductType.ContainsKey(entry.NameInProductStore))
			{
				_listProductType[entry.NameInProductStore] = entry;
				return;
			}

			_listProductType.Add(entry.NameInProductStore, entry);
		}

		public bool Contains(ProductType entry)
		{
			if (string.IsNullOrEmpty(entry.NameInProductStore))
			{
				return false;
			}

			return _listProductType.ContainsKey(entry.NameInProductStore);
		}

		public ProductType GetItem(string name)
		{
			if (_listProductType.ContainsKey(name))
			{
				return _listProductType[name];
			}

			return null;
		}
		#endregion
	}

	/// <summary>
	/// One product definition: a configuration file at CfgPath plus ordered step files, identity
	/// fields compared against the descriptor file, and the hash used to sign the packed archive.
	/// </summary>
	public class ProductType
	{
		private string _md5Salt = "SaltLakeCity";
		private List<ProductStep> _steps = new List<ProductStep>();
		private Dictionary<string, Dictionary<string, bool>> _descriptorExcludeLists = new Dictionary<string, Dictionary<string, bool>>();

		#region Properties

		public string NameInProductStore { get; set; }
		public string RootPath { get; set; }
		public string CfgPath { get; set; }
		/// <summary>
		/// Stays Guid.Empty until CreateMd5Hash runs.
		/// </summary>
		public Guid Md5Hash { get; private set; }

		public int StepNumb
		{
			get { return _steps.Count; }
		}

		public Dictionary<string, Dictionary<string, bool>> DescriptorExcludeLists
		{
			get { return _descriptorExcludeLists; }
		}
		#endregion

		#region Products: Product Identification Elements

		public byte ComponentAddressForInfos { get; set; }
		public int TimeoutReconnectMs { get; set; }
		public int WaitTimeBeforeReconnectMs { get; set; }

		public uint ElectronicRevision { get; set; }
		public string Feature { get; set; }
		public string Sap { get; set; }
		public string FirmwareBundleInfo { get; set; }
		public uint FirmwareBundleVersion { get; set; }
		#endregion

		#region Products: Step Elements

		public List<ProductStep> Steps
		{
			get { return _steps; }
		}

		public void AddStep(ProductStep step)
		{
			_steps.Add(step);
		}

		/// <summary>
		/// Keeps only the file name part of value and places it under RootPath: RootPath "C:\pkg"
		/// and "sub\fw.bin" give "C:\pkg\fw.bin". Null, empty, or a value ending in a separator
		/// gives "".
		/// </summary>
		public string BuildFullPath(string value)
		{
			string path = string.Empty;
			if (!string.IsNullOrEmpty(value))
			{
				var fileName = Path.GetFileName(value);
				if (!string.IsNullOrEmpty(fileName))
				{
					path = Path.Combine(RootPath, fileName);
					path = Path.GetFullPath(path);
				}
			}
			return path;
		}
		#endregion

		#region HW Identification Elements

		public string ProductName { get; set; }
		public string BootloaderRevision { get; set; }
		#endregion

		#region Public Functions

		/// <summary>
		/// The hashed bytes are the salt, then for each file, configuration first and steps in
		/// order, its file name followed by its full contents. Changing the order, a file name or
		/// any content changes the hash; the directory part of a path does not.
		/// </summary>
		public void CreateMd5Hash()
		{
			List<string> albumPathList = new List<string>() { CfgPath };
			for (int i = 0; i < StepNumb; i++)
			{
				albumPathList.Add(Steps[i].Path);
			}

			int impuls = 0;
			var ms = new MemoryStream();
			WriteBytes(GetBytes(_md5Salt), ms, ref impuls);

			foreach (var curPath in albumPathList)
			{
				WriteBytes(GetBytes(Path.GetFileName(curPath)), ms, ref impuls);

				using (Stream stm = CalrefenFile.OpenRead(curPath))
				{
					WriteBytes(new BinaryReader(stm).ReadBytes((int)stm.Length), ms, ref impuls);
				}
			}

			ms.Flush();
			ms.Seek(0, SeekOrigin.Begin);
			// The 16-byte MD5 digest fits a Guid exactly, which is how it is stored and written to
			// the .sign file.
			var hash = System.Security.Cryptography.MD5.Create().ComputeHash(ms);
			Md5Hash = new Guid(hash);
		}

		/// <summary>
		/// Copies raw UTF-16 code units, two bytes per char, so "ab" gives 4 bytes; no text
		/// encoding is applied.
		/// </summary>
		private static byte[] GetBytes(string str)
		{
			byte[] bytes = new byte[str.Length * sizeof(char)];
			System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}

		private static void WriteBytes(byte[] bytes, Stream ms, ref int offset)
		{
			var len2Write = bytes.Length;
			ms.Write(bytes, 0, len2Write);
			offset = offset + len2Write;
		}

		/// <summary>
		/// Errors are appended to errMsg, not thrown. The random temporary folder is removed in
		/// finally whether or not packing succeeds.
		/// </summary>
		public void PackProductToFwx(string pathFwx, ref string errMsg)
		{
			string albumPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			try
			{
				// start from scratch
				Directory.CreateDirectory(albumPath);

				// create file to save Md5 hash
				string pathTemp = Path.Combine(albumPath, ".sign");
				using (FileStream fs = CalrefenFile.Create(pathTemp))
				{
					var writer = new BinaryWriter(fs);
					// Writes the 16 hash bytes, which ReadMd5HashFromSignFile reads back from
					// RootPath after unpacking.
					writer.Write(Md5Hash.ToByteArray());
					writer.Flush();
				}

				// build album content
				var aliasPathList = new List<string>() { CfgPath };
				for (int i = 0; i < StepNumb; i++)
				{
					aliasPathList.Add(Steps[i].Path);
				}

				// add sign file to the file list
				aliasPathList.Add(pathTemp);

				// pack all files into the fwx archive
				ZipUtility.CreateZipFileFromFileList(pathFwx, aliasPathList);

			}
			catch (Exception e)
			{
				errMsg += string.Format("\n- error creating fwx file '{0}' ({1})", pathFwx, e.Message);
			}
			finally
			{
				// delete sandbox
				FileSystemUtility.DeleteCompleteDirectory(albumPath, true);
			}
		}

		/// <summary>
		/// Returns Guid.Empty and appends to errMsg when the file is missing or does not hold
		/// exactly 16 bytes, which the Guid constructor needs.
		/// </summary>
		public Guid ReadMd5HashFromSignFile(ref string errMsg)
		{
			string pathTemp = Path.Combine(RootPath, ".sign");
			try
			{
				using (FileStream fs = CalrefenFile.OpenRead(pathTemp))
				{
					var reader = new BinaryReader(fs);
					return new 	Guid(reader.ReadBytes((int)fs.Length));
				}

			}
			catch (Exception e)
			{
				errMsg += string.Format("\n- error reading sign file '{0}' ({1})", pathTemp, e.Message);
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Example: Sap "123", ProductName "My Box", ElectronicRevision 3, Feature "01",
		/// FirmwareBundleVersion 7 and empty info give "123_My_Box_V03.01_0007.fwx"; info "beta 2"
		/// would add "_beta_2" before ".fwx".
		/// </summary>
		public string GenerateFwxFilename()
		{
			bool hasInfo = !string.IsNullOrEmpty(FirmwareBundleInfo);
			return string.Format("{0}_{1}_V{2:D2}.{6:D2}_{3:D4}{4}{5}.fwx", Sap, ProductName.Replace(" ", "_"), ElectronicRevision, FirmwareBundleVersion, hasInfo ? "_" : "", hasInfo ? FirmwareBundleInfo.Replace(" ", "_") : "", Feature);
		}
		#endregion

		/// <summary>
		/// Returns true only when nothing was appended. German messages are appended to errMsg for
		/// each mismatch.
		/// </summary>
		public bool CheckCfgPropertiesConsistency(ref string errMsg)
		{
			var errTmp = "";
			// A candidate step writes MemId 0 to the info address or to a module address
			// (128–143).
			var lstModuleSteps = Steps.FindAll(step => step.MemId == 0 &&
													   (step.CanAddresses.Contains(ComponentAddressForInfos) ||
													    step.CanAddresses.Any(DescriptorStore.IsModule)));
			// With more than one candidate it cannot tell which descriptor file to check, so it
			// reports that and returns false.
			if (lstModuleSteps.Count() > 1)
			{
				errTmp += string.Format("\n- Serialnummer nicht eindeutig zuordenbar (mehr als 1 möglicher Schritt, Konfigurationsdatei: '{0}')", ProductName);
				errMsg += errTmp;
				return string.IsNullOrEmpty(errTmp);
			}

			var moduleStep = lstModuleSteps.FirstOrDefault();
			// No candidate step means there is nothing to compare, which counts as consistent.
			if (moduleStep == null) return true; // not checkable

			// This reads the step file as descriptor XML and throws if that fails; the exception
			// is not caught here.
			var store = DescriptorStore.Load(moduleStep.Path);
			string key;

			var currProductName = store.GetProductName(out key).Trim();
			if (string.Compare(ProductName, currProductName, true) != 0)
			{
				errTmp += string.Format("\n- Produktname nicht übereinstimmend (Konfigurationsdatei: '{0}', Descriptordatei: '{1}', Descriptor Name: '{2}')", ProductName, currProductName, key);
			}

			uint currElectronicRev = store.GetElectronicRevision(out key);
			if (ElectronicRevision != currElectronicRev)
			{
				errTmp += string.Format("\n- Device-Revision (Electronic) nicht übereinstimmend (Konfigurationsdatei: '{0}', Descriptordatei: '{1}', Descriptor Name: '{2}')", ElectronicRevision, currElectronicRev, key);
			}

			uint currFbVers = store.GetFirmwareBundleVersion(out key);
			if (FirmwareBundleVersion != currFbVers)
			{
				errTmp += string.Format("\n- Firmwarebundle-Version nicht übereinstimmend (Konfigurationsdatei: '{0}', Descriptordatei: '{1}', Descriptor Name: '{2}')", FirmwareBundleVersion, currFbVers, key);
			}

			var currSap = store.GetSapNo(out key).Trim();
			// Both SAP numbers lose leading '0' and '-' before a case-insensitive compare, so
			// "00123" matches "123".
			var sAP = Sap.TrimStart(new char[] { '0', '-' });
			var cUrrSap = currSap.TrimStart(new char[] { '0', '-' });
			if (string.Compare(sAP, cUrrSap, true) != 0)
			{
				errTmp += string.Format("\n- SAP-Nummern nicht übereinstimmend (Konfigurationsdatei: '{0}', Descriptordatei: '{1}', Descriptor Name: '{2}')", sAP, cUrrSap, key);
			}

			var currFbInfo = store.GetFirmwareBundleInfo(out key).Trim();
			if (string.Compare(FirmwareBundleInfo, currFbInfo , true) != 0)
			{
				errTmp += string.Format("\n- Firmwarebundle-Info nicht übereinstimmend (Konfigurationsdatei: '{0}', Descriptordatei: '{1}', Descriptor Name: '{2}')", FirmwareBundleInfo, currFbInfo, key);
			}

			// Mismatches do not stop the checks, so one call reports every differing field.
			errMsg += errTmp;
			return string.IsNullOrEmpty(errTmp);
		}
	}

	/// <summary>
	/// One update step: a file to send, the CAN addresses it goes to, and the memory id.
	/// </summary>
	public class ProductStep
	{
		public string Path { get; set; }
		public List<byte> CanAddresses { get; set; }
		public int MemId { get; set; }

		/// <summary>
		/// Joins the addresses as hex, so 0x80 and 0x21 give "80 / 21".
		/// </summary>
		public string CanAddressesAsString()
		{
			return string.Join(" / ", CanAddresses.Select(x => string.Format("{0:X}", x)).ToArray());
		}
	}
}
