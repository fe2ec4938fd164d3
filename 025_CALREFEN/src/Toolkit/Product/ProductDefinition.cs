/*
 * Reads, writes, copies and upgrades a product definition, which keeps a history of product
 * containers whose last entry is treated as current. Loading scans the XML text for ModelFile
 * options and pulls the base64 payload out of each Data element. It deserializes the rest of the
 * XML and then puts the decoded bytes back in document order. Saving does the reverse: it detaches
 * the bytes before XML serialization, writes them back as base64 blocks, and restores them on the
 * objects afterwards. After loading, evaluation descriptions that do not fit their result type are
 * dropped, older settings are migrated by version, and the per-result root-input cache is rebuilt.
 */
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using CALREFEN.Themeing;
using CALREFEN.Babel;

namespace CALREFEN.Toolkit.Product
{
	
	[DataContract(Name = "ProductDefinition")]
	[XmlRoot("ProductDescription")]
	[ReflectionKnownType]
	public class ProductDefinition : IProductDefinition, ICloneable
	{
		/// <summary>
		/// Built on the first read of Serializer with the known types of the product reflection
		/// scope, and then reused by every load and save.
		/// </summary>
		private static XmlSerializer _serializer;

		
		/// <summary>
		/// Maps each ResultID to the root input results found by ResultGraph. Every access locks on
		/// this dictionary, and a rebuild clears and refills it as a whole.
		/// </summary>
		private readonly Dictionary<Guid, List<ResultDescription>> _resultInputsCache = new Dictionary<Guid, List<ResultDescription>>();

		
		public static readonly Guid EmptyProductId = new Guid("1a17dd8aca8b4f9cb5883a52cc208333");

		/// <summary>
		/// Both collections start non-null so AddProduct works on a fresh instance; Current stays
		/// null until the first product is added.
		/// </summary>
		public ProductDefinition()
		{
			Description = new ProductDescription();
			Products = new List<ProductContainer>();
		}

		public static XmlSerializer Serializer
		{
			get
			{
				if (_serializer == null)
				{
					_serializer = new XmlSerializer(typeof(ProductDefinition), ReflectionCache.GetKnownTypes(ReflectionScope.Product).ToArray());
				}
				return _serializer;
			}
		}

		/// <summary>
		/// Represents the metadata of this Product 
		/// </summary>
		[XmlElement("ProductDescription")]
		[DataMember]
		public ProductDescription Description { get; set; }

		/// <summary>
		/// Represents the changings of this Product 
		/// </summary>
		[XmlArray("ProductHistory")]
		[XmlArrayItem("Product")]
		[DataMember]
		public List<ProductContainer> Products { get; set; }

		[XmlIgnore]
		public IEnumerable<ProductContainer> History
		{
			get
			{
				return Products;
			}
		}

		[XmlIgnore]
		public ProductContainer Current
		{
			// The last history entry is the current product; Load, the caches and the result
			// queries all dereference it, so they need at least one product.
			get { return Products.LastOrDefault(); }
		}

		#region Functions

		public void AddProduct(ProductContainer product)
		{
			Products.Add(product);
		}

		/// <summary>
		/// A wrapper of the stream that is used to load the product definition. This can be used to decrypt the data for example.
		/// </summary>
		public static Func<Stream, Stream> LoadStreamWrapper { get; set; }

		/// <summary>
		/// The file is only needed for the call itself, because Load reads the entire stream into
		/// memory before deserializing.
		/// </summary>
		public static IProductDefinition Load(string fileName)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				return Load(stream);
			}
		}

		public static IProductDefinition Load(Stream stream)
		{
			var wrapper = LoadStreamWrapper;

			// manipulatedInput receives the XML text minus the model payloads; names receives the
			// decoded payloads in the order their Data elements appear.
			var manipulatedInput = new StringBuilder();
			var names = new List<byte[]>();

			// prepare stream reader
			var reader = new StreamReader(wrapper != null ? wrapper(stream) : stream, Encoding.UTF8);


#pragma warning disable CS1712

			// copy from stream to manipulatedInput until one of the patterns is found in stream.
			// If a pattern is found return the index of the found pattern
			// otherwise return -1.
			int CopyUntil(string[] patterns)
			{
				// One match counter per pattern: each character read is appended, then compared
				// with the next expected character of every pattern; a mismatch resets that
				// counter to zero. It returns the index of the first pattern completed, or -1 at
				// end of stream. Example: after reading "<Data " for the patterns "<Data>", "<Data
				// />", "</Option>", the second counter stands at 6 and the first has been reset.
				var patternIndices = new int[patterns.Length];
				while (!reader.EndOfStream)
				{
					var c = (char)reader.Read();
					manipulatedInput.Append(c);
					for (var patternIndex = 0; patternIndex < patterns.Length; patternIndex++)
					{
						if (patterns[patternIndex][patternIndices[patternIndex]] != c)
						{
							patternIndices[patternIndex] = 0;
							continue;
						}
						if (++patternIndices[patternIndex] == patterns[patternIndex].Length)
						{
							return patternIndex;
						}
					}
				}
				return -1;
			}
			// Each pass copies text up to the next ModelFile option; text after the last one is
			// copied by a call that returns -1 at end of stream, which ends the loop.
			while (! reader.EndOfStream)
			{
				if (CopyUntil(new[] { "<Option Name=\"ModelFile\">" }) != 0)
				{
					continue;
				}
				while (true)
				{
					// Inside one ModelFile option each Data element is one model file; "</Option>"
					// or end of stream ends the option.
					var p = CopyUntil(new[] { "<Data>", "<Data />", "</Option>" });
					if (p == 0)
					{
						// read model and copy
						var inbuf = new char[32768];
						var chunks = new List<byte[]>();
						// Base64 characters up to the next '<' are read in blocks of 32768 and are
						// not appended, so the serializer sees an empty Data element. Because
						// 32768 is a multiple of 4, every full block decodes on its own, and any
						// padding can only fall in the last block.
						char c = (char)reader.Read();
						while (c != '<')
						{
							int pos = 0;
							for (; pos < inbuf.Length && c != '<'; pos++)
							{
								inbuf[pos] = c;
								c = (char)reader.Read();
							}
							chunks.Add(Convert.FromBase64CharArray(inbuf, 0, pos));
						}
						// The '<' that ended the payload was consumed by the loop, so it is put
						// back to keep the closing tag intact.
						manipulatedInput.Append('<');
						// Joins the decoded blocks into one array; for example, blocks of 24576
						// and 100 bytes give a 24676-byte model.
						var dataArray = new byte[chunks.Sum(x => x.Length)];
						int offset = 0;
						foreach (var chunk in chunks)
						{
							Array.Copy(chunk, 0, dataArray, offset, chunk.Length);
							offset += chunk.Length;
						}
						names.Add(dataArray);
						continue;
					}
					// A self-closing Data element still records an empty payload, so positions in
					// names stay aligned with the named model files.
					if (p == 1)
					{
						// empty model
						names.Add(new byte[0]);
						continue;
					}
					break;
				}
			}
#pragma warning restore
			IProductDefinition productDefinition;
			using (var stream2 = new MemoryStream(Encoding.UTF8.GetBytes(manipulatedInput.ToString())))
			{
				productDefinition = Serializer.Deserialize<IProductDefinition>(stream2);
			}
			// set the ModelFile
			int modelFileIndex = 0;
			// Payloads are reassigned by walking History, then each ProductCalculationSetting,
			// then its descriptions, then every named model file, which is the same order Save
			// uses to detach them. More entries than payloads makes the indexer throw.
			foreach (var calculationSetting in productDefinition.History.SelectMany(p => p.ProductParts.OfType<ProductCalculationSetting>()).SelectMany(x => x.CalculationDescriptions))
			{
				var modelFile = calculationSetting.Options?.FirstOrDefault(x => x.Name == "ModelFile")?.Value;
				if (modelFile is NamedByteDataCollection namedModelFiles)
				{
					foreach (var namedModelFile in namedModelFiles)
					{
						namedModelFile.Data = names[modelFileIndex++];
					}
				}
			}
			// Fewer named model files than payloads means the XML and the extracted data did not
			// line up.
			if (modelFileIndex < names.Count)
			{
				throw new Exception("Deserializing ModelFiles failed.");
			}

			// Iterates over a snapshot because entries are removed during the loop. Only the
			// current product is checked: numerical and complex results need their matching
			// description class, both spectrum kinds need SpectralEvaluationDescription, and any
			// other result type is removed.
			foreach (var ev in productDefinition.Current.EvaluationSetting.EvaluationDescriptions.ToList())
			{
				switch (ev.Result.ResultType)
				{
					case ResultType.Numerical:
						if (!(ev is NumericalEvaluationDescription))
							productDefinition.Current.EvaluationSetting.EvaluationDescriptions.Remove(ev);
						break;
					case ResultType.Complex:
						if (!(ev is ComplexEvaluationDescription))
							productDefinition.Current.EvaluationSetting.EvaluationDescriptions.Remove(ev);
						break;
					case ResultType.Spectrum:
					case ResultType.ComplexSpectrum:
						if (!(ev is SpectralEvaluationDescription))
							productDefinition.Current.EvaluationSetting.EvaluationDescriptions.Remove(ev);
						break;
					default:
						productDefinition.Current.EvaluationSetting.EvaluationDescriptions.Remove(ev);
						break;
				}
			}
			// Migration runs before the cache build so ResultGraph sees the upgraded calculation
			// options.
			productDefinition.UpdateAfterDeserialization();

			productDefinition.UpdateCaches();
			return productDefinition;
		}

		// update caches of JIT calculations
		public void UpdateCaches()
		{
			UpdateResultInputsCache();
		}

		/// <summary>
		/// Walks down the calculations from the given <see cref="ResultDescription"/> and produces a
		/// list containing all calculations that do not have any required inputs.
		/// This is used for the JIT calculation.
		/// </summary>
		public List<ResultDescription> FindRootInputsForResult(ResultDescription resultDescription)
		{
			List<ResultDescription> rootInputs;
			// A missing ID triggers a full rebuild; Monitor locks are reentrant, so the nested
			// lock inside UpdateResultInputsCache does not block.
			lock (_resultInputsCache)
			{
				if (!_resultInputsCache.ContainsKey(resultDescription.ResultID))
				{
					UpdateResultInputsCache();
				}
			}

			// An ID that is still absent after the rebuild leaves rootInputs null and yields a new
			// empty list. An ID that is present returns the cached list instance itself, so
			// callers must not modify it.
			lock (_resultInputsCache)
			{
				_resultInputsCache.TryGetValue(resultDescription.ResultID, out rootInputs);
			}
			return rootInputs ?? new List<ResultDescription>();
		}

		private void UpdateResultInputsCache()
		{
			lock (_resultInputsCache)
			{
				_resultInputsCache.Clear();
				// Only the current product's calculation descriptions form the graph; older
				// history entries get no cache entries.
				var graph = new ResultGraph(Current.CalculationSetting.CalculationDescriptions, "ResultInputsCache");
				foreach (var kvp in graph.IdToNode)
				{
					_resultInputsCache.Add(kvp.Key, kvp.Value.GetRootInputs(true).Select(x => x.Result).ToList());
				}
			}
		}

		/// <summary>
		/// Collects all calculated results of the current product
		/// </summary>
		public IEnumerable<ResultDescription> GetResultDescriptions()
		{
			// Outputs without a ResultDescription are skipped, and the list is materialized so
			// later edits to the descriptions do not change it.
			return Current.CalculationSetting.CalculationDescriptions.SelectMany(
				c => c.Outputs.Where(x => x.Output != null).Select(o => o.Output)).ToList();
		}

		public IEnumerable<OutputResultDefinition> GetOutputResultDefintions()
		{
			return Current.CalculationSetting.CalculationDescriptions.SelectMany(
				c => c.Outputs.Where(x => x.Output != null)).ToList();
		}


		public IEnumerable<ResultDescription> GetResultDescriptionsOfEnabledOutputs()
		{
			// Unlike the two methods above, this query is not materialized and reflects the
			// IsEnabled flags at the time it is enumerated.
			return Current.CalculationSetting.CalculationDescriptions.SelectMany(
				c => c.Outputs.Where(x => x.Output != null && x.IsEnabled).Select(x => x.Output));
		}


		/// <summary>
		/// Saves this <see cref="ProductDefinition"/> to the given file.
		/// </summary>
		public static void Save(IProductDefinition product, string fileName)
		{
			// Serializing into memory first means the target file is only created after
			// serialization succeeded, so a size-limit exception leaves an existing file
			// untouched.
			using (var stream = new MemoryStream())
			{
				Save(product, stream);
				stream.Seek(0, SeekOrigin.Begin);
				using (var targetFile = new FileStream(fileName, FileMode.Create, FileAccess.Write))
				{
					stream.CopyTo(targetFile);
				}
			}
		}

		public static void Save(IProductDefinition product, Stream stream)
		{
			// Each named model file is compressed if possible, its bytes are kept in names, and
			// Data is set to an empty array so the XML serializer writes no payload.
			var names = new List<byte[]>();
			foreach (var calcSetting in product.History.SelectMany(p => p.ProductParts.OfType<ProductCalculationSetting>()).SelectMany(x => x.CalculationDescriptions))
			{
				var modelFile = calcSetting.Options?.FirstOrDefault(x => x.Name == "ModelFile")?.Value;
				if (modelFile is NamedByteDataCollection namedModelFiles)
				{
					foreach (var namedModelFile in namedModelFiles)
					{
						namedModelFile.CompressIfPossible();
						names.Add(namedModelFile.Data);
						namedModelFile.Data = new byte[0];
					}
				}
			}

			try
			{
				// Estimates the base64 size in MiB with integer arithmetic. Example: 94371840 raw
				// bytes times 4 divided by 3145728 gives 120, which is over the limit of 100.
				// About 75 MiB of raw data is the most that passes.
				var sum = names.Sum(x => x.Length) * 4 / (3*1024*1024);
				if (sum > 100)
				{
					throw new LocalizableException(new LocalizableText("ModelFilesToLarge Sum: {0} Mb Max: {1} Mb", sum, 100));
				}
				// Disposing the reader also closes mem; the writer is not disposed, so the
				// caller's stream stays open and is only flushed.
				var mem = new MemoryStream();
				using (var reader = new StreamReader(mem, Encoding.UTF8))
				{
					// The serialized XML is rewound and re-read character by character so payloads
					// can be spliced into the text while copying to the target stream.
					Serializer.Serialize(mem, product);
					mem.Seek(0, SeekOrigin.Begin);
					var writer = new StreamWriter(stream, Encoding.UTF8);

#pragma warning disable CS1712
					// copy from reader to writer until one of the patterns is found in stream.
					// If a pattern is found return the index of the found pattern
					// otherwise return -1.
					int CopyUntil(string[] patterns)
					{
						var patternIndices = new int[patterns.Length];
						while (!reader.EndOfStream)
						{
							var c = (char)reader.Read();
							writer.Write(c);
							for (var patternIndex = 0; patternIndex < patterns.Length; patternIndex++)
							{
								if (patterns[patternIndex][patternIndices[patternIndex]] != c)
								{
									patternIndices[patternIndex] = 0;
									continue;
								}
								if (++patternIndices[patternIndex] == patterns[patternIndex].Length)
								{
									return patternIndex;
								}
							}
						}
						return -1;
					}

					int nameIndex = 0;
					while (!reader.EndOfStream)
					{
						if (CopyUntil(new[] { "<Option Name=\"ModelFile\">" }) != 0)
						{
							continue;
						}
						while (true)
						{
							// The prefix "<Data" matches the element whatever follows it; any
							// other result than 0 ends the current option.
							if (CopyUntil(new[] { "<Data", "</Option>" }) != 0)
							{
								break;
							}
							// Payloads are consumed in the same traversal order used when they
							// were detached. An empty payload leaves the serialized element
							// untouched.
							var data = names[nameIndex++];
							if (!data.Any())
							{
#pragma warning restore
								continue;
							}
							// The three characters after "<Data" are dropped and replaced with
							// '>', which turns a self-closing " />" into an opening tag for the
							// payload.
							reader.Read();
							reader.Read();
							reader.Read();
							writer.Write('>');
							var outbuf = new char[32768]; //2^15 base64 characters --> 2^15 * 6 / 8 bytes
							// Each step encodes 24576 bytes into exactly 32768 characters with no
							// padding, so the blocks join into the same text as encoding the whole
							// array. Example: 50000 bytes become blocks of 32768, 32768 and 1132
							// characters.
							for (int i = 0; i < data.Length; i += 32768 * 6 / 8 )
							{
								var size = Convert.ToBase64CharArray(data, i, System.Math.Min(32768 * 6 / 8, data.Length - i), outbuf, 0);
								writer.Write(outbuf, 0, size);
							}
							writer.Write("</Data>");
							writer.Flush();
						}
					}
					// More payloads than Data elements found in the output means the text and the
					// objects did not line up; the finally block still restores the data.
					if (nameIndex < names.Count)
					{
						throw new Exception("Serializing ModelFiles failed.");
					}
					writer.Flush();
				}
			}
			finally
			{
				// Puts the bytes back on the live objects in the same order, so the product keeps
				// its model files, now possibly compressed, even if serialization threw.
				var nameIndex = 0;
				foreach (var calcSetting in product.History.SelectMany(p => p.ProductParts.OfType<ProductCalculationSetting>()).SelectMany(x => x.CalculationDescriptions))
				{
					var modelFile = calcSetting.Options?.FirstOrDefault(x => x.Name == "ModelFile")?.Value;
					if (modelFile is NamedByteDataCollection namedModelFiles)
					{
						foreach (var namedModelFile in namedModelFiles)
						{
							namedModelFile.Data = names[nameIndex++];
						}
					}
				}
			}
		}

		/// <summary>
		/// Migration steps are keyed by each settings object's Version and each step raises it, so
		/// a second run leaves already upgraded items alone; every product in the history is
		/// covered.
		/// </summary>
		public void UpdateAfterDeserialization()
		{
			// The table type is replaced before missing settings are created, so the defaults are
			// made for the list type.
			foreach (var item in Products.SelectMany(x => x.ProductParts.OfType<ProductViewSetting>()).SelectMany(x => x.ViewSettings.SelectMany(y => y.ViewItemSettings)).Where(z => z.ResultType == ResultViewType.ResultTable))
			{
				item.ResultType = ResultViewType.ResultList;
			}
			foreach (var viewItem in Products.SelectMany(x => x.ProductParts.OfType<ProductViewSetting>())
				.SelectMany(x => x.ViewSettings.SelectMany(y => y.ViewItemSettings)).Where(z => z.Settings == null))
			{
				viewItem.Settings = viewItem.ResultType.CreateViewItemSetting();
			}
			foreach (var type in Products.SelectMany(x => x.ProductParts.OfType<ProductViewSetting>())
				.SelectMany(x => x.ViewSettings.SelectMany(y => y.ViewItemSettings.Select(z => z.Settings).OfType<DoubleViewItemSettings>())))
			{
				// Steps run in sequence, so a version 1 item passes through the upgrades to 2, 3,
				// 4 and 5 in one call.
				if (type.Version < 2)
				{
					if (type.Trend_Duration != null)
					{
						type.Trend_Duration2.TrendDurationMode = TrendDurationMode.Fixed;
						type.Trend_Duration2.FixedValueMs = (long)type.Trend_Duration.Value;
					}
					type.Version = 2;
				}
				if (type.Version < 3)
				{
					// Both bounds missing gives a default scale; otherwise the bounds are ordered
					// and a missing one counts as 0. Example: MinY 10 and MaxY 2 give Custom(2,
					// 10), while MinY null and MaxY 50 give Custom(0, 50).
					type.Trend_YAxisScale = type.Trend_MinY == null && type.Trend_MaxY == null ?
						new AxisScale() :
						new AxisScale(AxisScaleMode.Custom, System.Math.Min(type.Trend_MinY.GetValueOrDefault(), type.Trend_MaxY.GetValueOrDefault()), System.Math.Max(type.Trend_MinY.GetValueOrDefault(), type.Trend_MaxY.GetValueOrDefault()));
					type.Trend_MinY = null;
					type.Trend_MaxY = null;
					type.Version = 3;
				}
				if(type.Version < 4)
				{
					// MigrateToTheme copies each old property into theme entries and clears it;
					// the overrides are then stored in serialized form.
					var theme = new Theme2(ThemeType.Individual, "DoubleViewItemSettings.Value");
					MigrateToTheme(type, nameof(type.Value_TitleFontSize), theme, "ValueBoxTitleFontSize");
					type.ValueThemeOverrides = theme.GetSerializedDictionaryWithLocalValues(true);
					var theme2 = new Theme2(ThemeType.Individual, "DoubleViewItemSettings.Trend");
					MigrateToTheme(type, nameof(type.Trend_TitleFontSize), theme2, "TrendChart.TitleFontSize");
					MigrateToTheme(type, nameof(type.Trend_LabelFontSize), theme2, "TrendChart.LabelFontSize");
					type.TrendThemeOverrides = theme2.GetSerializedDictionaryWithLocalValues(true);
					type.Version = 4;
				}
				if (type.Version < 5)
				{
					// Every occurrence in the string is replaced, so the key
					// "ValueBoxTitleFontSize" becomes "DoubleBox.TitleFontSize".
					type.ValueThemeOverrides = type.ValueThemeOverrides?.Replace("ValueBox", "DoubleBox.");
					type.Version = 5;
				}
			}
			foreach (var item in Products.SelectMany(x => x.ProductParts.OfType<ProductViewSetting>()).SelectMany(x => x.ViewSettings.SelectMany(y => y.ViewItemSettings)).Where(y => y.Settings is SpectrumViewItemSettings))
			{
				var setting = (SpectrumViewItemSettings)item.Settings;
				// Version 2 carries no data change; the step only moves the version forward.
				if(setting.Version < 2)
				{
					setting.Version = 2;
				}
				if (setting.Version < 3)
				{
					setting.XAxisScale = setting.Value_MinX == null && setting.Value_MaxX == null ?
						new AxisScale() :
						new AxisScale(AxisScaleMode.Custom, System.Math.Min(setting.Value_MinX.GetValueOrDefault(), setting.Value_MaxX.GetValueOrDefault()), System.Math.Max(setting.Value_MinX.GetValueOrDefault(), setting.Value_MaxX.GetValueOrDefault()));
					setting.YAxisScale = setting.Value_MinY == null && setting.Value_MaxY == null ?
						new AxisScale() :
						new AxisScale(AxisScaleMode.Custom, System.Math.Min(setting.Value_MinY.GetValueOrDefault(), setting.Value_MaxY.GetValueOrDefault()), System.Math.Max(setting.Value_MinY.GetValueOrDefault(), setting.Value_MaxY.GetValueOrDefault()));
					setting.Value_MinX = null;
					setting.Value_MaxX = null;
					setting.Value_MinY = null;
					setting.Value_MaxY = null;
					setting.Version = 3;
				}
				if (setting.Version < 4)
				{
					var theme = new Theme2(ThemeType.Individual, "SpectrumViewItemSettings");
					MigrateToTheme(setting, nameof(setting.TitleFontSize), theme, "SpectrumChart.TitleFontSize");
					// The single old label font size feeds both the label and the legend theme
					// keys.
					MigrateToTheme(setting, nameof(setting.LabelFontSize), theme, "SpectrumChart.LabelFontSize", "SpectrumChart.LegendFontSize");
					MigrateToTheme(setting, nameof(setting.InformationLabelFontSize), theme, "SpectrumChart.InformationLabelFontSize");
					setting.ThemeOverrides = theme.GetSerializedDictionaryWithLocalValues(true);
					setting.Version = 4;
				}
				if (setting.Version < 5)
				{
					// For example, "SpectrumChart.TitleFontSize" becomes "Spectrum.TitleFontSize".
					setting.ThemeOverrides = setting.ThemeOverrides?.Replace("SpectrumChart.", "Spectrum.");
					setting.Version = 5;
				}
			}
			foreach (var item in Products.SelectMany(x => x.ProductParts.OfType<ProductViewSetting>()).SelectMany(x => x.ViewSettings.SelectMany(y => y.ViewItemSettings)).Where(y => y.Settings is StringViewItemSettings))
			{
				var setting = (StringViewItemSettings)item.Settings;
				if (setting.Version < 2)
				{
					var theme = new Theme2(ThemeType.Individual, "StringViewItemSettings");
					MigrateToTheme(setting, nameof(setting.Value_TitleFontSize), theme, "StringResultTitleFontSize");
					MigrateToTheme(setting, nameof(setting.Value_Color), theme, "StringResultColor");
					MigrateToTheme(setting, nameof(setting.Value_BackgroundColor), theme, "StringResultBackgroundColor");
					MigrateToTheme(setting, nameof(setting.Value_BorderColor), theme, "StringResultBorderColor");
					MigrateToTheme(setting, nameof(setting.Value_TitleColor), theme, "StringResultTitleColor");
					MigrateToTheme(setting, nameof(setting.Value_TitleBackgroundColor), theme, "StringResultTitleBackgroundColor");
					setting.ThemeOverrides = theme.GetSerializedDictionaryWithLocalValues(true);
					setting.Version = 2;
				}
				// The lookahead skips occurrences already followed by a dot, so
				// "StringResultColor" becomes "StringResult.Color", while "StringResult.Color"
				// stays unchanged.
				if (setting.Version < 3)
				{
					// Rename StringResultXxx to StringResult.Xxx in each theme override line
					if(setting.ThemeOverrides != null)
						setting.ThemeOverrides = new Regex("StringResult(?=[^.])").Replace(setting.ThemeOverrides, "StringResult.");

					setting.Version = 3;
				}
			}
			// A CpkValue item with ShowTrend set becomes its own CpkValueWithTrend type.
			foreach (var item in Products.SelectMany(x => x.ProductParts.OfType<ProductViewSetting>()).SelectMany(x => x.ViewSettings.SelectMany(y => y.ViewItemSettings)))
			{
				if (item.ResultType == ResultViewType.ResultTable)
				{
					item.ResultType = ResultViewType.ResultList;
				}
				else if (item.ResultType == ResultViewType.CpkValue && item.ShowTrend)
				{
					item.ResultType = ResultViewType.CpkValueWithTrend;
				}
			}

			// Renamed "ElementCount" to "ItemCountMax" for PCIKonstanteItemcount
			foreach (var calc in Products.SelectMany(x => x.ProductParts.OfType<ProductCalculationSetting>()).SelectMany(x => x.CalculationDescriptions).Where(x => x.CalculationType == "ProcessCababilityIndex"))
			{
				var itemCountMax = calc.Options.FirstOrDefault(x => x.Name == "ItemCountMax");
				var elementCount = calc.Options.FirstOrDefault(x => x.Name == "ElementCount");
				// When both options exist, the old value overwrites ItemCountMax and the old entry
				// is removed; otherwise the old option is simply renamed.
				if (elementCount != null)
				{
					if (itemCountMax != null)
					{
						itemCountMax.Value = elementCount.Value;
						((PropertyCollection)calc.Options).Remove(elementCount);
					}
					else
					{
						elementCount.Name = "ItemCountMax";
					}
				}
			}

			// Rename Color...
			foreach (var prod in Products)
			{
				// Only the first calculation setting of each product is migrated by the color and
				// film thickness steps.
				var colorSetting = prod.ProductParts.OfType<ProductCalculationSetting>().FirstOrDefault();
				if (colorSetting == null)
					continue;
				foreach (var calc in colorSetting.CalculationDescriptions.Where(x => x.CalculationType == "Color"))
				{
					foreach (var output in calc.Outputs.Where(x => x.Output != null))
					{
						// Categories not listed here keep their value.
						switch (output.Output.ResultCategory)
						{
							case "://L/STristimulus":
								output.Output.ResultCategory = "://L/SColorValue_Category_Tristimulus";
								break;
							case "://L/SCIE 1976 L*a*b*":
								output.Output.ResultCategory = "://L/SColorValue_Category_CIE 1976 L*a*b*";
								break;
							case "://L/SCIE 1976 LCh":
								output.Output.ResultCategory = "://L/SColorValue_Category_CIE 1976 LCh";
								break;
							case "://L/SHunter Lab":
								output.Output.ResultCategory = "://L/SColorValue_Category_Hunter Lab";
								break;
						}
					}
				}

				foreach (var calc in colorSetting.CalculationDescriptions.Where(x => x.CalculationType == "FilmLayerThickness"))
				{
					// Iterates over a snapshot because outputs may be removed. Example: "Layer1
					// Geometrical" becomes "Thickness Layer1" with unit µm, "Layer1 FFT Spectrum"
					// becomes "FFT Spectrum Layer1", and "... Optical" outputs are dropped.
					foreach (var output in calc.Outputs.Where(x => x.Output != null).ToList())
					{
						var label = output.Output.ResultLabel;
						if (label.EndsWith(" Optical"))
						{
							calc.Outputs.Remove(output);
						}
						else if (label.EndsWith(" Geometrical"))
						{
							output.Output.ResultLabel = "Thickness " + label.Substring(0, label.Length - " Geometrical".Length);
							output.Output.UnitLabel = "µm";
						}
						else if (label.EndsWith(" FFT Spectrum"))
						{
							output.Output.ResultLabel = "FFT Spectrum " + label.Substring(0, label.Length - " FFT Spectrum".Length);
						}
					}
				}
			}

			// Rename OPC Triggers
			foreach (var prod in Products)
			{
				foreach (var pattern in prod.ProductParts.OfType<ProductPatternSetting>())
				{
					foreach (var cps in pattern.ChamberPatternSettings)
					{
						foreach (var seq in cps.PatternSequences)
						{
							foreach (var element in seq.Patterns)
							{
								// Null-conditional access skips patterns with no trigger or no
								// info.
								if (element.StartTrigger?.Info?.Name == "OPC")
								{
									element.StartTrigger.Info.Name = ProductPatternSetting.OpcStartTriggerName;
								}
							}
						}
					}
				}
			}
		}

		private static void MigrateToTheme(ViewItemSettingBase setting, string propertyName, Theme3Base theme3Base, params string[] themeKeys)
		{
			// The property is found by name through reflection on the runtime type. Every theme
			// key receives the same value, and a null value adds no entries.
			var property = setting.GetType().GetProperty(propertyName);
			var value = property.GetValue(setting);
			if(value != null)
			{
				if (property.PropertyType == typeof(Color4D))
				{
					theme3Base.AddEntries(themeKeys.Select(x => new ThemeEntry(x, ((Color4D)value).ToColor())));
				}
				else if (property.PropertyType == typeof(double?))
				{
					theme3Base.AddEntries(themeKeys.Select(x => new ThemeEntry(x, ((double?)value).Value)));
				}
				else if (property.PropertyType == typeof(StrokeStyle?))
				{
					theme3Base.AddEntries(themeKeys.Select(x => new ThemeEntry(x, ((StrokeStyle?)value).Value)));
				}
				else
				{
					Logger.Warning($"{nameof(ProductDefinition)}.{nameof(MigrateToTheme)} Property type not supported: {property.PropertyType}");
				}
			}
			// The property is cleared in every case, so a value of an unsupported type is only
			// logged and then lost.
			property.SetValue(setting, null);
		}

		#endregion

		#region JIT calculation

		public ResultDescription GetResultDescription(Guid key)
		{
			// Searches a freshly built list of the current product's results and returns null when
			// no ResultID matches.
			return GetResultDescriptions().FirstOrDefault(rd => rd.ResultID == key);
		}

		public object Clone()
		{
			// The copy is a Save and Load round trip, so it also applies the model size limit,
			// compresses this instance's model files, and runs the filtering and migrations of
			// Load.
			using (var memoryStream = new MemoryStream())
			{
				Save(this, memoryStream);
				memoryStream.Position = 0;
				return Load(memoryStream);
			}
		}

		#endregion
	}
}
