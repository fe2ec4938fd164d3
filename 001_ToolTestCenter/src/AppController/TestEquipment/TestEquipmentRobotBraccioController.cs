/*
 * Configures a robot test station with three kinds of setting: a serial port picked from the ports
 * present on the machine, a root folder for movement files, and up to nine movement slots, M1 to
 * M9. Each slot setter reduces the path of an existing file to its bare file name and stores any
 * other text unchanged. Movements gathers the filled slots into a fresh dictionary keyed M1 to M9
 * on every read, so it always mirrors the current settings. UpdateComposableProperties supplies
 * the serial port choices, and the lifecycle hooks do no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Composables;
using System.IO.Ports;
using CALREFEN.Common.IO;
using CALREFEN.IO;
using System.IO;

namespace Tool.TestCenter.AppController.TestEquipment
{
    [ComposableType(ComposableKind.TestEquipment, 
                    "Robot Braccio Equipment", description: "Robot Braccio Test Equipment")]
    public class TestEquipmentRobotBraccioController : InitializableComposableBase, ITestEquipmentRobotBraccioController
    {
        /// <summary>
        /// Built anew on each get, so changes made to the returned dictionary are not kept. Null or
        /// empty slots are left out: with only M2 and M5 set, the result has exactly the keys M2
        /// and M5. The keys are the short slot names, not the longer names in PropertyNames.
        /// </summary>
        public Dictionary<string, string> Movements
        {
            get
            {
                Dictionary<string, string> containerDict = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(M1))
                {
                    // Add throws on a duplicate key, but that cannot happen here because each
                    // literal key appears only once.
                    containerDict.Add("M1", M1);
                }
                if (!String.IsNullOrEmpty(M2))
                {
                    containerDict.Add("M2", M2);
                }
                if (!String.IsNullOrEmpty(M3))
                {
                    containerDict.Add("M3", M3);
                }
                if (!String.IsNullOrEmpty(M4))
                {
                    containerDict.Add("M4", M4);
                }
                if (!String.IsNullOrEmpty(M5))
                {
                    containerDict.Add("M5", M5);
                }
                if (!String.IsNullOrEmpty(M6))
                {
                    containerDict.Add("M6", M6);
                }
                if (!String.IsNullOrEmpty(M7))
                {
                    containerDict.Add("M7", M7);
                }
                if (!String.IsNullOrEmpty(M8))
                {
                    containerDict.Add("M8", M8);
                }
                if (!String.IsNullOrEmpty(M9))
                {
                    containerDict.Add("M9", M9);
                }
                return containerDict;
            }
        }

        public TestEquipmentRobotBraccioController()
        {
        }

        /// <summary>
        /// Supplies, as the choices for the SerialPort combo box, the serial port names found on
        /// this machine. The list is a snapshot taken on each call of this method.
        /// </summary>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            var result = base.UpdateComposableProperties(properties);
            // The type is written out in full because inside this class the simple name SerialPort
            // binds to the string property. Single throws if no property, or more than one, is
            // named SerialPort.
            result.Single(x => x.Name == PropertyNames.SerialPort).AvailableValues = System.IO.Ports.SerialPort.GetPortNames();
            return result;
        }

        /// <summary>
        /// Holds the property names used by the attributes; the SerialPort entry is also the key
        /// that UpdateComposableProperties looks for.
        /// </summary>
        private static class PropertyNames
        {
            public const string MovementsCategory = "MovementsCategory";
            public const string MovementsRootPath = "MovementsRootPath";
            public const string M1 = "Movement_1";
            public const string M2 = "Movement_2";
            public const string M3 = "Movement_3";
            public const string M4 = "Movement_4";
            public const string M5 = "Movement_5";
            public const string M6 = "Movement_6";
            public const string M7 = "Movement_7";
            public const string M8 = "Movement_8";
            public const string M9 = "Movement_9";
            public const string SerialPort = "SerialPort";
            public const string SerialPortCategory = "SerialPortCategory";
        }

        /// <summary>
        /// Starts empty; its combo box choices are filled by UpdateComposableProperties, not by the
        /// attribute.
        /// </summary>
        [Property(name: PropertyNames.SerialPort,
                  displayName: "Serial Port",
                  category: "SerialPortCategory",
                  description: "Name of the serial communication port to use for peripheral communication with serial devices.",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.ComboBox,
                  SortOrder = 10)]
        public string SerialPort { get; set; }

        /// <summary>
        /// Once an existing file is assigned, the movement slots keep only its file name, so this
        /// folder is the only location kept in the settings.
        /// </summary>
        [Property(name: PropertyNames.MovementsRootPath,
                  displayName: "Root Path",
                  category: PropertyNames.MovementsCategory,
                  description: "Root Path to Braccio Robot *.rbd files",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.Folder,
                  SortOrder = 20)]
        public string MovementsRootPath { get; set; }

        /// <summary>
        /// Backing field for M1; it holds either a bare file name or whatever other text was
        /// assigned.
        /// </summary>
        private string _m1;

        [Property(name: PropertyNames.M1,
                  displayName: "M1",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 1",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 30)]
        public string M1
        {
            get { return _m1; }
            set
            {
                // If the value names an existing file, only the name with its extension is kept: a
                // path ending in \moves\pick.rbd is stored as pick.rbd. Otherwise the value is
                // stored as given, so a path to a file that is missing at that moment stays a full
                // path.
                if (CalrefenFile.Exists(value))
                {
                    // FileInfo.Name only drops the directory part; no file is opened.
                    FileInfo fiMovement = new FileInfo(value);
                    _m1 = fiMovement.Name;
                }
                else
                {
                    // A bare name comes back unchanged on either branch, because FileInfo.Name of
                    // a bare name is that same name.
                    _m1 = value;
                }
            }
        }

        private string _m2;

        /// <summary>
        /// The same storing rule as in M1 applies to this slot and to M3 through M9; only the
        /// backing field and the sort order differ.
        /// </summary>
        [Property(name: PropertyNames.M2,
                  displayName: "M2",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 2",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 31)]
        public string M2
        {
            get { return _m2; }
            set
            {
                if (CalrefenFile.Exists(value))
                {
                    FileInfo fiMovement = new FileInfo(value);
                    _m2 = fiMovement.Name;
                }
                else
                {
                    _m2 = value;
                }
            }
        }

        private string _m3;

        [Property(name: PropertyNames.M3,
                  displayName: "M3",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 3",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 32)]
        public string M3
        {
            get { return _m3; }
            set
            {
                if (CalrefenFile.Exists(value))
                {
                    FileInfo fiMovement = new FileInfo(value);
                    _m3 = fiMovement.Name;
                }
                else
                {
                    _m3 = value;
                }
            }
        }

        private string _m4;

        [Property(name: PropertyNames.M4,
                  displayName: "M4",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 4",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 33)]
        public string M4
        {
            get { return _m4; }
            set
            {
                if (CalrefenFile.Exists(value))
                {
                    FileInfo fiMovement = new FileInfo(value);
                    _m4 = fiMovement.Name;
                }
                else
                {
                    _m4 = value;
                }
            }
        }

        private string _m5;

        [Property(name: PropertyNames.M5,
                  displayName: "M5",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 5",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 34)]
        public string M5
        {
            get { return _m5; }
            set
            {
                if (CalrefenFile.Exists(value))
                {
                    FileInfo fiMovement = new FileInfo(value);
                    _m5 = fiMovement.Name;
                }
                else
                {
                    _m5 = value;
                }
            }
        }

        private string _m6;

        [Property(name: PropertyNames.M6,
                  displayName: "M6",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 6",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 35)]
        public string M6
        {
            get { return _m6; }
            set
            {
                if (CalrefenFile.Exists(value))
                {
                    FileInfo fiMovement = new FileInfo(value);
                    _m6 = fiMovement.Name;
                }
                else
                {
                    _m6 = value;
                }
            }
        }

        private string _m7;

        [Property(name: PropertyNames.M7,
                  displayName: "M7",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 7",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 36)]
        public string M7
        {
            get { return _m7; }
            set
            {
                if (CalrefenFile.Exists(value))
                {
                    FileInfo fiMovement = new FileInfo(value);
                    _m7 = fiMovement.Name;
                }
                else
                {
                    _m7 = value;
                }
            }
        }

        private string _m8;

        [Property(name: PropertyNames.M8,
                  displayName: "M8",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 8",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 37)]
        public string M8
        {
            get { return _m8; }
            set
            {
                if (CalrefenFile.Exists(value))
                {
                    FileInfo fiMovement = new FileInfo(value);
                    _m8 = fiMovement.Name;
                }
                else
                {
                    _m8 = value;
                }
            }
        }

        private string _m9;

        /// <summary>
        /// Last slot; sort order 38 places it after M1 to M8, and Movements adds its entry last.
        /// </summary>
        [Property(name: PropertyNames.M9,
                  displayName: "M9",
                  category: PropertyNames.MovementsCategory,
                  description: "Movement Definition 9",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.File,
                  SortOrder = 38)]
        public string M9
        {
            get { return _m9; }
            set
            {
                if (CalrefenFile.Exists(value))
                {
                    FileInfo fiMovement = new FileInfo(value);
                    _m9 = fiMovement.Name;
                }
                else
                {
                    _m9 = value;
                }
            }
        }


        public override void PreSubcomponentsInit()
        {
        }

        /// <summary>
        /// Returns true without checks, so nothing in the configuration, such as a missing movement
        /// file, is verified here.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        /// <summary>
        /// The class opens no port or file, so de-init has nothing to release.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
        }
    }
}
