using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace CALREFEN.IO.Gaml {
    /// <remarks />
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [GeneratedCode("System.Xml", "2.0.50727.4927")]
    [DataContractAttribute(Name = "GAML")]
    public class GAML : INotifyPropertyChanged, IHaveParameters {
        [EditorBrowsable(EditorBrowsableState.Never)]
        private ObservableCollection<experiment> experimentField;
        [EditorBrowsable(EditorBrowsableState.Never)]
        private GAMLIntegrity integrityField;
        [EditorBrowsable(EditorBrowsableState.Never)]
        private string nameField;
        [EditorBrowsable(EditorBrowsableState.Never)]
        private string pathField;
        [EditorBrowsable(EditorBrowsableState.Never)]
        private ObservableCollection<parameter> parameterField;
        [EditorBrowsable(EditorBrowsableState.Never)]
        private versiontype versionField;
        private static XmlSerializer serializer;

        public GAML() {
            experimentField = new ObservableCollection<experiment>();
            parameterField = new ObservableCollection<parameter>();
            integrityField = new GAMLIntegrity();
        }
        [DataMember]
        public GAMLIntegrity integrity {
            get => integrityField;
            set {
                if (integrityField != null) {
                    if (!integrityField.Equals(value)) {
                        integrityField = value;
                        OnPropertyChanged("integrity");
                    }
                } else {
                    integrityField = value;
                    OnPropertyChanged("integrity");
                }
            }
        }

        /// <remarks />
        [XmlElement("parameter")]
        [DataMember]
        public ObservableCollection<parameter> parameter {
            get => parameterField;
            set {
                if (parameterField != null) {
                    if (!parameterField.Equals(value)) {
                        parameterField = value;
                        OnPropertyChanged("parameter");
                    }
                } else {
                    parameterField = value;
                    OnPropertyChanged("parameter");
                }
            }
        }

        /// <remarks />
        [XmlElement("experiment")]
        [DataMember]
        public ObservableCollection<experiment> experiment {
            get => experimentField;
            set {
                if (experimentField != null) {
                    if (!experimentField.Equals(value)) {
                        experimentField = value;
                        OnPropertyChanged("experiment");
                    }
                } else {
                    experimentField = value;
                    OnPropertyChanged("experiment");
                }
            }
        }

        /// <remarks />
        [XmlAttribute]
        [DataMember]
        public versiontype version {
            get => versionField;
            set {
                if (!versionField.Equals(value)) {
                    versionField = value;
                    OnPropertyChanged("version");
                }
            }
        }

        /// <remarks />
        [XmlAttribute]
        [DataMember]
        public string name {
            get => nameField;
            set {
                if (nameField != null) {
                    if (!nameField.Equals(value)) {
                        nameField = value;
                        OnPropertyChanged("name");
                    }
                } else {
                    nameField = value;
                    OnPropertyChanged("name");
                }
            }
        }

        [XmlIgnore]
        public string Path {
            get => pathField;
            set {
                if (pathField != null) {
                    if (!pathField.Equals(value)) {
                        pathField = value;
                        OnPropertyChanged("path");
                    }
                } else {
                    pathField = value;
                    OnPropertyChanged("path");
                }
            }
        }

        private static XmlSerializer Serializer {
            get {
                if (serializer == null) {
                    serializer = new XmlSerializer(typeof (GAML));
                }
                return serializer;
            }
        }

        /// <remarks />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <remarks />
        public virtual void OnPropertyChanged(string info) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <remarks />
        public virtual string Serialize() {
            StreamReader streamReader = null;
            MemoryStream memoryStream = null;
            try {
                memoryStream = new MemoryStream();
                Serializer.Serialize(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                streamReader = new StreamReader(memoryStream);
                return streamReader.ReadToEnd();
            } finally {
                if (streamReader != null) {
                    streamReader.Dispose();
                }
                if (memoryStream != null) {
                    memoryStream.Dispose();
                }
            }
        }

        /// <remarks />
        public static bool Deserialize(string xml, out GAML obj, out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(xml);
                return true;
            } catch (Exception e) {
                exception = e;
            }
            return false;
        }

        public static bool Deserialize(string xml, out GAML obj) {
            Exception exception = null;
            return Deserialize(xml, out obj, out exception);
        }

        public static GAML Deserialize(string xml) {
            StringReader stringReader = null;
            try {
                stringReader = new StringReader(xml);
                return (GAML) Serializer.Deserialize(XmlReader.Create(stringReader));
            } finally {
                if (stringReader != null) {
                    stringReader.Dispose();
                }
            }
        }

        /// <remarks />
        public virtual bool SaveToFile(string fileName, out Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            } catch (Exception e) {
                exception = e;
            }
            return false;
        }

        public virtual void SaveToFile(string fileName) {
            StreamWriter streamWriter = null;
            try {
                string xml = Serialize();
                FileInfo xmlFile = new FileInfo(fileName);
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xml);
                streamWriter.Close();
            } finally {
                if (streamWriter != null) {
                    streamWriter.Dispose();
                }
            }
        }

        public static bool LoadFromFile(string fileName, out GAML obj, out Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                obj.Path = fileName;
                return true;
            } catch (Exception ex) {
                exception = ex;
            }
            return false;
        }

        public static bool LoadFromFile(string fileName, out GAML obj) {
            Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static GAML LoadFromFile(string fileName) {
            FileStream file = null;
            StreamReader sr = null;
            try {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);
                string xml = sr.ReadToEnd();
                sr.Close();
                file.Close();

                GAML obj = Deserialize(xml);
                obj.Path = fileName;
                return obj;
            } finally {
                if (file != null) {
                    file.Dispose();
                }
                if (sr != null) {
                    sr.Dispose();
                }
            }
        }

        public virtual GAML Clone() {
            return (GAML) MemberwiseClone();
        }
    }
}
