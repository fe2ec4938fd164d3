/*
 * Stores a named list of result graph nodes and saves or loads it as a DataContract XML file. Each
 * node ties a result description to its index, enabled flag, calculation index and type, and an
 * evaluation description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Math.Calculation;
using System.IO;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Data
{
    [DataContract]
    [ReflectionKnownType]
    public class ResultGraphData
    {
        /// <summary>
        /// One serializer is shared by all instances and is given the known result, calculation and
        /// action types from the reflection cache, so derived types inside nodes can be written and
        /// read back.
        /// </summary>
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(ResultGraphData), ReflectionCache.GetKnownTypes(ReflectionScope.Result | ReflectionScope.Calculation | ReflectionScope.Action).ToArray());

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Nodes")]
        public List<ResultGraphNodeData> Nodes { get; set; }

        public void Save(string fileName)
        {
            // Save and Load both lock the shared serializer, so only one file operation runs at a
            // time across all instances.
            lock (Serializer)
            {
                // FileMode.Create overwrites any existing file of that name.
                using (var fileStream = new FileStream(fileName, FileMode.Create))
                {
                    Serializer.WriteObject(fileStream, this);
                }
            }
        }

        public static ResultGraphData Load(string fileName)
        {
            lock (Serializer)
            {
                // FileMode.Open throws if the file does not exist.
                using (var fileStream = new FileStream(fileName, FileMode.Open))
                {
                    return ((ResultGraphData) Serializer.ReadObject(fileStream));
                }
            }
        }
    }

    [DataContract]
    [ReflectionKnownType]
    public class ResultGraphNodeData
    {
        [DataMember(Name = "Result")]
        public ResultDescription Result { get; set; }

        [DataMember(Name = "Index")]
        public int Index { get; set; }

        [DataMember(Name = "IsEnabled")]
        public bool IsEnabled { get; set; }

        [DataMember(Name = "CalculationIndex")]
        public int CalculationIndex { get; set; }

        [DataMember(Name = "CalculationType")]
        public string CalculationType { get; set; }

        [DataMember(Name = "EvaluationDescription")]
        public EvaluationDescription EvaluationDescription { get; set; }
    }
}
