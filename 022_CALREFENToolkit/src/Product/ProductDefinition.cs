/*
 * Reads, writes, clones and migrates product definitions stored as indented XML, where the header
 * may be followed by an encrypted body. Load wraps the input in DecryptingProxyStream, which
 * replays the first three lines as they are and, when the fourth line does not end with
 * "<ProductHistory>", treats that line as Base64 encryption metadata and decrypts the rest block
 * by block. Save does the reverse through EncryptingProxyStream. Both sides move large ModelFile
 * byte arrays outside the XML serializer and splice them in as Base64, matching them to Data
 * elements purely by traversal order. After loading, mismatched evaluation descriptions are
 * pruned, versioned migrations run, and the lock-guarded result-inputs cache is rebuilt from the
 * current product.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.Toolkit.View;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Represents the definition of a product.
	/// </summary>
	[DataContract(Name = "ProductDefinition")]
	[XmlRoot("ProductDescription")]
	[ReflectionKnownType]
	public class ProductDefinition : IProductDefinition, ICloneable
	{
		#region Fields

		/// <summary>
		/// Cache dictionary for the inputs of all results (for all calculation descriptions) of this product.
		/// </summary>
		private readonly Dictionary<Guid, List<ResultDescription>> _resultInputsCache = new Dictionary<Guid, List<ResultDescription>>();

		/// <summary>
		/// Empty or undefined ProductId.
		/// </summary>
		public static readonly Guid EmptyProductId = new Guid("1a17dd8aca8b4f9cb5883a52cc208333");

		/// <summary>
		/// Crypto API for encrypting cpdf files.
		/// </summary>
		private static readonly EncryptDecryptData Crypto = new EncryptDecryptData();

		/// <summary>
		/// Serializer for handling product definitions.
		/// </summary>
		public static Lazy<XmlSerializer> Serializer { get; } = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(ProductDefinition), ReflectionCache.GetKnownTypes(ReflectionScope.Default).ToArray()));

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ProductDefinition"/> class.
		/// </summary>
		public ProductDefinition()
		{
			// Both members are set here so that History and Current work on a fresh instance;
			// Current is still null until a product is added.
			Description = new ProductDescription();
			Products = new List<ProductContainer>();
		}

		#endregion

		/// <summary>
		/// Obtains or sets the <see cref="ProductDescription"/>.
		/// </summary>
		[XmlElement("ProductDescription")]
		[DataMember]
		public ProductDescription Description { get; set; }

		/// <summary>
		/// Order is significant: the last entry is Current. The element name is also the marker
		/// that DecryptingProxyStream and ReadDescription look for at the end of the fourth line of
		/// a saved file.
		/// </summary>
		[XmlArray("ProductHistory")]
		[XmlArrayItem("Product")]
		[DataMember]
		public List<ProductContainer> Products { get; set; }

		/// <summary>
		/// Exposes the same list as Products, not a copy.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<ProductContainer> History => Products;

		/// <summary>
		/// LastOrDefault yields null for an empty history, and every method that reads
		/// Current.CalculationSetting then throws a NullReferenceException.
		/// </summary>
		[XmlIgnore]
		public ProductContainer Current => Products.LastOrDefault();

		/// <summary>
		/// Add a <see cref="ProductContainer"/>
		/// </summary>
		/// <param name="product"></param>
		public void AddProduct(ProductContainer product)
		{
			// The new product becomes Current. The result-inputs cache is not touched here: an
			// unknown result ID triggers a rebuild in FindRootInputsForResult, but IDs already
			// cached keep their old entries until UpdateCaches runs.
			Products.Add(product);
		}

		/// <summary>
		/// Finds the required input(s) (leaf node(s)) for a specific result.
		/// </summary>
		/// <param name="resultDescription"></param>
		/// <returns></returns>
		public List<ResultDescription> FindRootInputsForResult(ResultDescription resultDescription)
		{
			List<ResultDescription> resultInputs;
			// On a cache miss the whole cache is rebuilt from Current, not just the missing entry.
			// Monitor locks are reentrant, so the nested lock inside UpdateResultInputsCache
			// succeeds on the same thread.
			lock (_resultInputsCache)
			{
				if (!_resultInputsCache.ContainsKey(resultDescription.ResultID))
				{
					UpdateResultInputsCache();
				}
			}

			lock (_resultInputsCache)
			{
				// The cached list instance itself is returned, so a caller that changes it also
				// changes the cache.
				_resultInputsCache.TryGetValue(resultDescription.ResultID, out resultInputs);
			}

			// An ID that is still absent after a rebuild is not a node of the result graph; the
			// caller then gets a new empty list instead of null.
			return resultInputs ?? new List<ResultDescription>();
		}

		/// <summary>
		/// Makes a deep copy of this product definition.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// The deep copy comes from a full Save and Load round trip in memory. It therefore
			// goes through encryption when EncryptionInfo is set, and through pruning, migrations
			// and the cache rebuild, like any loaded file.
			using (var stream = new MemoryStream())
			{
				Save(this, stream);

				// Save leaves the position at the end, so it is rewound before Load reads.
				stream.Position = 0;

				return Load(stream);
			}
		}

		private void UpdateResultInputsCache()
		{
			lock (_resultInputsCache)
			{
				// The cache is cleared first so that IDs no longer produced by Current drop out.
				// It is then refilled with one entry per graph node, mapping the node's ID to the
				// results of its root inputs.
				_resultInputsCache.Clear();

				var resultGraph = new ResultGraph(Current.CalculationSetting.CalculationDescriptions, null, "ResultInputsCache");
				foreach (var resultGraphNode in resultGraph.IdToNode)
				{
					_resultInputsCache.Add(resultGraphNode.Key, resultGraphNode.Value.GetRootInputs(true).Select(x => x.Result).ToList());
				}
			}
		}

		/// <summary>
		/// Returns all results.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<ResultDescription> GetResultDescriptions()
		{
			// Flattens the outputs of every calculation description of Current and skips outputs
			// whose Output is null. ToList creates a snapshot, so later edits to the descriptions
			// do not show through.
			return Current.CalculationSetting.CalculationDescriptions.SelectMany(c => c.Outputs.Where(x => x.Output != null).Select(o => o.Output)).ToList();
		}

		/// <summary>
		/// Returns all results.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<OutputResultDefinition> GetOutputResultDefintions()
		{
			// Same traversal as GetResultDescriptions, but it returns the output definitions
			// themselves, so IsEnabled and the other flags stay reachable.
			return Current.CalculationSetting.CalculationDescriptions.SelectMany(c => c.Outputs.Where(x => x.Output != null)).ToList();
		}

		public IEnumerable<ResultDescription> GetResultDescriptionsOfEnabledOutputs()
		{
			// Unlike the two methods above, this query is not materialized. It is re-evaluated on
			// each enumeration and reflects the descriptions as they are at that moment.
			return Current.CalculationSetting.CalculationDescriptions.SelectMany(c => c.Outputs.Where(x => x.Output != null && x.IsEnabled).Select(x => x.Output));
		}

		/// <summary>
		/// Optional hook to wrap the incoming data stream, e.g. for decompression.
		/// </summary>
		public static Func<Stream, Stream> LoadStreamWrapper { get; set; }

		/// <summary>
		/// Get ProductDefinition from product file (*.cpf, chamber product or recipe product).
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static IProductDefinition Load(string fileName)
		{
			// Opens the file and delegates to Load(Stream). The using block closes the file once
			// the whole definition has been parsed.
			using (var input = CalrefenFile.OpenRead(fileName))
			{
				return Load(input);
			}
		}

		/// <summary>
		/// Parses only the header, without deserializing the whole product. It expects the layout
		/// written by Save: two leading lines, then the whole ProductDescription element on the
		/// third line. Disposing the StreamReader also closes the stream that was passed in.
		/// </summary>
		public static ProductDescription ReadDescription(Stream stream)
		{
			ProductDescription description;
			using (var sr = new StreamReader(stream, Encoding.UTF8))
			{
				// Skips the first two lines that Save copies verbatim: the XML declaration and the
				// root start tag.
				sr.ReadLine();
				sr.ReadLine();
				var line = sr.ReadLine();
				var descreaderSettings = new XmlReaderSettings
				{
					CheckCharacters = false,
					IgnoreWhitespace = true
				};
				var mSerializerDescription = new XmlSerializer(typeof(ProductDescription));
				using (var reader = new StringReader(line))
				{
					description = (ProductDescription)mSerializerDescription.Deserialize(XmlReader.Create(reader, descreaderSettings));
				}

				var pos = stream.Position;
				var line3 = sr.ReadLine();
				// In a plain file the fourth line ends with the ProductHistory start tag. Any
				// other content is the Base64 encryption metadata line that Save inserts before
				// the encrypted body.
				if (!line3.EndsWith("<ProductHistory>"))
				{
					UpdateEncryptionInfo(description, line3);
				}
			}
			return description;
		}

		private static void UpdateEncryptionInfo(ProductDescription description, string line)
		{
			// The description is flagged as encrypted before decoding, so a line that is not valid
			// Base64 (FormatException) or does not decrypt still leaves IsEncrypted set when the
			// exception propagates.
			description.IsEncrypted = true;
			var infoBuffer = Crypto.DecryptData(Convert.FromBase64String(line));
			var mSerializerInfo = new XmlSerializer(typeof(ProductEncryptionMetaData));
			using (var reader = new StreamReader(new MemoryStream(infoBuffer), Encoding.UTF8))
			{
				description.EncryptionInfo = (ProductEncryptionMetaData)mSerializerInfo.Deserialize(reader);
			}
		}

		public static IProductDefinition Load(Stream stream)
		{
			var originalStream = LoadStreamWrapper;
			var manipulatedInput = new StringBuilder();
			var modelFileBuffers = new List<byte[]>();

			// The proxy reads and classifies the header in its constructor, so after this line the
			// encrypted or plain nature of the stream is known.
			var streamProxy = new DecryptingProxyStream(stream);

			// The optional wrapper is applied on top of the proxy, so it receives already
			// decrypted bytes.
			var reader = new StreamReader(originalStream != null ? originalStream(streamProxy) : streamProxy, Encoding.UTF8);

			// Copies characters into manipulatedInput and returns the index of the first pattern
			// fully matched, or -1 at end of stream. Each pattern keeps a count of matched leading
			// characters and resets it to zero on a mismatch. Example for "<Data>": after "<Da"
			// the count is 3, and a following 't' makes it 4.
			int CopyUntil(string[] patterns)
			{
				var progress = new int[patterns.Length];
				while (!reader.EndOfStream)
				{
					var ch = (char)reader.Read();
					manipulatedInput.Append(ch);
					for (var i = 0; i < patterns.Length; ++i)
					{
						if (patterns[i][progress[i]] != ch) progress[i] = 0;
						else if (++progress[i] == patterns[i].Length) return i;
					}
				}
				return -1;
			}

			while (!reader.EndOfStream)
			{
				// The outer loop ends once no further ModelFile option exists, because CopyUntil
				// then returns -1 at end of stream.
				if (CopyUntil(new[] { "<Option Name=\"ModelFile\">" }) == 0)
				{
					while (true)
					{
						// Inside a ModelFile option: 0 is a Data element with Base64 content, 1 is
						// an empty Data element, 2 closes the option.
						var res = CopyUntil(new[] { "<Data>", "<Data />", "</Option>" });
						if (res == 0)
						{
							// 32768 characters is a multiple of 4, so a full chunk never splits a
							// Base64 group and decodes on its own. The Base64 text is not appended
							// to manipulatedInput, so the XML that gets deserialized has an empty
							// Data element and the payload is never held as one large string.
							const int bufferSize = 32 * 1024;
							var inBuffer = new char[bufferSize];
							var fileParts = new List<byte[]>();
							// Reads up to the '<' that starts the closing Data tag. That character
							// is consumed here, which is why it is appended again below.
							var ch = (char)reader.Read();
							while (ch != '<')
							{
								int i;
								for (i = 0; i < bufferSize && ch != '<'; ++i)
								{
									inBuffer[i] = ch;
									ch = (char)reader.Read();
								}
								fileParts.Add(Convert.FromBase64CharArray(inBuffer, 0, i));
							}
							manipulatedInput.Append('<'); // the consumed "<" of the closing tag
							// Joins the decoded chunks into one array. Example: chunks of 24576
							// and 848 bytes give a 25424-byte file.
							var file = new byte[fileParts.Sum(x => x.Length)];
							var pos = 0;
							foreach (var arr in fileParts)
							{
								Array.Copy(arr, 0, file, pos, arr.Length);
								pos += arr.Length;
							}
							modelFileBuffers.Add(file);
						}
						else if (res == 1)
						{
							// An empty Data element still takes a slot, so the buffer indices stay
							// aligned with the Data items that are reassigned later.
							modelFileBuffers.Add(new byte[0]);
						}
						else
						{
							break;
						}
					}
				}
			}

			IProductDefinition product;
			using (var input = new MemoryStream(Encoding.UTF8.GetBytes(manipulatedInput.ToString())))
			{
				// The stripped XML is small enough to re-encode into a memory stream and hand to
				// the shared serializer.
				product = Serializer.Value.Deserialize<IProductDefinition>(input);
			}

			// The metadata line captured by the proxy is applied only after deserialization,
			// because the Description object exists only from that point on.
			if (streamProxy.EncryptionInfo != null)
			{
				UpdateEncryptionInfo(product.Description, streamProxy.EncryptionInfo);
			}

			var index = 0;
			foreach (var p in product.History.SelectMany(x => x.ProductParts).OfType<ProductCalculationSetting>().SelectMany(x => x.CalculationDescriptions))
			{
				if (p.Options?.FirstOrDefault(x => x.Name == "ModelFile")?.Value is NamedByteDataCollection collection)
				{
					foreach (var data in collection)
					{
						// Buffers are reassigned in the same traversal order as Save, which covers
						// the calculation settings of every product in the history.
						data.Data = modelFileBuffers[index++];
					}
				}
			}

			// The counts must match exactly. Surplus buffers raise this exception, while more Data
			// items than buffers fail earlier with ArgumentOutOfRangeException on the list index.
			if (index < modelFileBuffers.Count)
			{
				throw new Exception("Deserializing ModelFiles failed.");
			}

			// Removes every evaluation description of Current whose class does not fit its result
			// type. ToList makes a snapshot so that removal during the loop is allowed. Example: a
			// Numeric result paired with a ComplexEvaluationDescription is dropped. Spectrum and
			// SpectrumArray both require SpectralEvaluationDescription, and any other result type
			// is always removed.
			foreach (var evaluationDescription in product.Current.EvaluationSetting.EvaluationDescriptions.ToList())
			{
				switch (evaluationDescription.Result.ResultType)
				{
					case ResultType.Numeric:
						if (!(evaluationDescription is NumericalEvaluationDescription))
						{
							product.Current.EvaluationSetting.EvaluationDescriptions.Remove(evaluationDescription);
						}
						break;
					case ResultType.Complex:
						if (!(evaluationDescription is ComplexEvaluationDescription))
						{
							product.Current.EvaluationSetting.EvaluationDescriptions.Remove(evaluationDescription);
						}
						break;
					case ResultType.Spectrum:
					case ResultType.SpectrumArray:
						if (!(evaluationDescription is SpectralEvaluationDescription))
						{
							product.Current.EvaluationSetting.EvaluationDescriptions.Remove(evaluationDescription);
						}
						break;
					default:
						product.Current.EvaluationSetting.EvaluationDescriptions.Remove(evaluationDescription);
						break;
				}
			}
			// Migrations run before the cache rebuild because they can remove calculation outputs
			// (FilmLayerThickness), which changes the result graph.
			product.UpdateAfterDeserialization();
			product.UpdateCaches();
			return product;
		}

		/// <summary>
		/// Public entry point for rebuilding the result-inputs cache after Current or its
		/// calculation descriptions change.
		/// </summary>
		public void UpdateCaches()
		{
			UpdateResultInputsCache();
		}

		/// <summary>
		/// Read-only, forward-only stream. It first replays the buffered header bytes, then either
		/// passes the remaining bytes through or decrypts them in fixed-size blocks.
		/// </summary>
		private sealed class DecryptingProxyStream : Stream
		{
			private static readonly EncryptDecryptData Crypto = new EncryptDecryptData();
			private readonly Stream _stream;
			private bool _decrypt;

			private byte[] _preRead;
			private int _preReadPos;

			private byte[] _decryptedBuffer;
			private readonly byte[] _readBuf;
			private int _numBuffered;

			public string EncryptionInfo { get; private set; }

			public DecryptingProxyStream(Stream stream)
			{
				_stream = stream;
				// The first three lines are buffered byte for byte, line endings included, so the
				// XML reader still sees them.
				_preRead = ReadLine().Concat(ReadLine()).Concat(ReadLine()).ToArray();
				var tmp = ReadLine().ToArray();
				// Trim removes the line ending so that the EndsWith test works. In the encrypted
				// case the metadata line is kept out of the replay buffer, so the XML parser never
				// sees it, and every byte after it is ciphertext.
				var analyze = Encoding.UTF8.GetString(tmp).Trim();
				if (!analyze.EndsWith("<ProductHistory>"))
				{
					_decrypt = true;
					EncryptionInfo = analyze;
				}
				else
				{
					_preRead = _preRead.Concat(tmp).ToArray();
				}
				// The read buffer is 8 KiB plus the extra length the cipher adds to a one-byte
				// input. This lines up with the 8 KiB plaintext blocks that EncryptingProxyStream
				// encrypts one at a time.
				var blockOverhead = Crypto.EncryptData(new byte[] { 1 }).Length - 1;
				_readBuf = new byte[8 * 1024 + blockOverhead];
			}

			/// <summary>
			/// Lazy iterator that yields bytes up to and including '\n'. Reading one byte per call
			/// means it never consumes anything past the line, and the Concat chain in the
			/// constructor is enumerated in order.
			/// </summary>
			private IEnumerable<byte> ReadLine()
			{
				var next = _stream.ReadByte();
				while (next != -1)
				{
					yield return (byte)next;
					if (next == '\n') break;
					next = _stream.ReadByte();
				}
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

			public override int Read(byte[] buffer, int offset, int count)
			{
				// Returns only header bytes, even when count is larger. The Stream contract allows
				// short reads, and the next call moves on to the body.
				if (_preReadPos < _preRead.Length)
				{
					var read = 0;
					while (_preReadPos < _preRead.Length && read < count)
					{
						buffer[offset++] = _preRead[_preReadPos++];
						read++;
					}
					return read;
				}
				else if (!_decrypt)
				{
					return _stream.Read(buffer, offset, count);
				}
				else
				{
					if (_numBuffered == 0)
					{
						var totalRead = 0;
						// Loops because a single underlying Read may return fewer bytes than
						// requested. Only the last block of the stream may come out shorter, and
						// it is then copied to an array of exactly that length before decryption.
						while (totalRead < _readBuf.Length)
						{
							var read = _stream.Read(_readBuf, totalRead, _readBuf.Length - totalRead);
							if (read == 0) break;
							totalRead += read;
						}
						if (totalRead == 0) return 0;

						_decryptedBuffer = Crypto.DecryptData(totalRead == _readBuf.Length ? _readBuf : _readBuf.Take(totalRead).ToArray());
						_numBuffered = _decryptedBuffer.Length;
					}
					// _numBuffered counts the bytes still unread, measured from the end of the
					// block. Example: an 8192-byte block read with count 1024 leaves 7168, so the
					// next copy starts at 8192 - 7168 = 1024.
					if (count > _numBuffered) count = _numBuffered;
					Array.Copy(_decryptedBuffer, _decryptedBuffer.Length - _numBuffered, buffer, offset, count);
					_numBuffered -= count;
					return count;
				}
			}

			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
			public override void Flush() => throw new NotSupportedException();
		}

		/// <summary>
		/// Write-only stream that collects output in an 8 KiB buffer. With encryption off it writes
		/// the buffer as it is; with encryption on it encrypts each full buffer as one block.
		/// </summary>
		private sealed class EncryptingProxyStream : Stream
		{
			private static readonly EncryptDecryptData Crypto = new EncryptDecryptData();
			private readonly Stream _stream;
			private bool _encrypt;

			private int _used = 0;
			private readonly byte[] _buffer = new byte[8 * 1024];

			public EncryptingProxyStream(Stream stream) => _stream = stream;
			public void ToggleEncryption()
			{
				// Pending bytes are flushed under the current mode first, so nothing written
				// before the switch ends up encrypted, or left plain, by mistake.
				Flush();
				_encrypt = !_encrypt;
			}

			public override bool CanRead => false;
			public override bool CanSeek => false;
			public override bool CanWrite => true;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

			public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();

			public override void Write(byte[] buffer, int offset, int count)
			{
				// Splits a write that would overflow the buffer. Example: with 8000 bytes used and
				// count 500, the first 192 bytes fill the buffer and flush it, and the remaining
				// 308 bytes start a new buffer.
				if (count + _used > _buffer.Length)
				{
					var toCopy = _buffer.Length - _used;
					Write(buffer, offset, toCopy);
					Write(buffer, offset + toCopy, count - toCopy);
					return;
				}
				Array.Copy(buffer, offset, _buffer, _used, count);
				_used += count;
				if (_used == _buffer.Length)
				{
					FlushBuffer();
				}
			}

			private void FlushBuffer()
			{
				// A partial buffer is encrypted from a trimmed copy. The reader expects every
				// block except the last to be full-size, so flushing while encrypting lines up
				// only when it is the final flush.
				var data = _encrypt ? _used == _buffer.Length ? Crypto.EncryptData(_buffer) : Crypto.EncryptData(_buffer.Take(_used).ToArray()) : _buffer;
				_stream.Write(data, 0, _encrypt ? data.Length : _used);
				_used = 0;
			}

			public override void Flush()
			{
				FlushBuffer();
				_stream.Flush();
			}
		}

		/// <summary>
		/// Save product to  product file (*.cpf, chamber product or recipe product).
		/// </summary>
		/// <param name="product"></param>
		/// <param name="fileName"></param>
		public static void Save(IProductDefinition product, string fileName)
		{
			// The product is serialized into memory first, so the target file is only created once
			// serialization has succeeded and is not left truncated when an exception occurs.
			Logger.Information($"Saving product '{product?.Description?.Name}' to file '{fileName}'.\r\nTrace:\r\n{Environment.StackTrace}", true);

			using (var output = new MemoryStream())
			{
				Save(product, output);

				output.Seek(0, SeekOrigin.Begin);

				using (var stream = CalrefenFile.Create(fileName))
				{
					output.CopyTo(stream);
				}
			}
		}

		public static void Save(IProductDefinition product, Stream stream)
		{
			var encryptionInfo = product.Description.EncryptionInfo;

			var modelFileBuffers = new List<byte[]>();
			// Must use the same traversal as Load: history, then calculation settings, then
			// calculation descriptions, then the first ModelFile option. The Data order depends on
			// it.
			var modelFiles = product.History.SelectMany(x => x.ProductParts).OfType<ProductCalculationSetting>()
				.SelectMany(x => x.CalculationDescriptions).Where(x => x.Options?.FirstOrDefault(y => y.Name == "ModelFile")?.Value is NamedByteDataCollection).ToList();
			foreach (var p in modelFiles)
			{
				if (p.Options?.FirstOrDefault(x => x.Name == "ModelFile")?.Value is NamedByteDataCollection collection)
				{
					foreach (var data in collection)
					{
						// The bytes are detached, so the XML serializer writes empty Data elements
						// that are filled in later as streamed Base64.
						data.CompressIfPossible();
						modelFileBuffers.Add(data.Data);
						data.Data = new byte[0];
					}
				}
			}

			try
			{
				// Estimates the Base64 size in MiB: ((bytes * 4) / 3) >> 20. Example: 78,643,200
				// bytes gives 104,857,600, which shifts to 100 and passes, since only values above
				// 100 throw.
				var totalSize = modelFileBuffers.Sum(x => x.Length) * 4 / 3 >> 20; // conservative estimation
				if (totalSize > 100) // Mb
				{
					throw new LocalizableException(new LocalizableText("ModelFilesToLarge Sum: {0} Mb Max: {1} Mb", totalSize, 100));
				}

				var memStream = new MemoryStream();
				using (var reader = new StreamReader(memStream, Encoding.UTF8))
				{
					// The XmlWriter is disposed before the seek so that all XML is in memStream.
					// By default it does not close memStream.
					using (var xmlStream = XmlWriter.Create(memStream,
						new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize, Encoding = Encoding.UTF8 }))
					{
						Serializer.Value.Serialize(xmlStream, product);
					}
					memStream.Seek(0, SeekOrigin.Begin);

					if (encryptionInfo != null)
					{
						// Encryption starts switched off, so the header and the metadata line are
						// written in plain text, where ReadDescription and the decrypting proxy
						// can read them.
						stream = new EncryptingProxyStream(stream);
					}

					// This writer is never disposed, which leaves the caller's stream open. The
					// final Flush is what pushes the last text and the last encrypted block out.
					var writer = new StreamWriter(stream, Encoding.UTF8);

					int CopyUntil(string[] patterns)
					{
						var progress = new int[patterns.Length];
						while (!reader.EndOfStream)
						{
							var ch = (char)reader.Read();
							writer.Write(ch);
							for (var i = 0; i < patterns.Length; ++i)
							{
								if (patterns[i][progress[i]] != ch) progress[i] = 0;
								else if (++progress[i] == patterns[i].Length) return i;
							}
						}
						return -1;
					}

					// The first three lines are copied unchanged; they form the plain header that
					// Load replays.
					writer.WriteLine(reader.ReadLine());
					writer.WriteLine(reader.ReadLine());
					writer.WriteLine(reader.ReadLine());

					if (encryptionInfo != null)
					{
						var encryptionInfoLine = string.Empty;
						// The metadata is serialized to XML, encrypted and Base64-encoded, so it
						// fits on a single line.
						using (var infoWrite = new StreamWriter(new MemoryStream(), Encoding.UTF8))
						{
							var mSerializerInfo = new XmlSerializer(typeof(ProductEncryptionMetaData));
							mSerializerInfo.Serialize(infoWrite, encryptionInfo);
							infoWrite.Flush();
							var bytes = ((MemoryStream) infoWrite.BaseStream).ToArray();
							var tmp = Crypto.EncryptData(bytes);
							var temp = Convert.ToBase64String(tmp);
							encryptionInfoLine = temp;
						}
						writer.WriteLine(encryptionInfoLine);
						// Flushing before the toggle makes sure the header and the metadata line
						// leave the writer while encryption is still off.
						writer.Flush();
						((EncryptingProxyStream)stream).ToggleEncryption();
					}

					var index = 0;
					while (!reader.EndOfStream)
					{
						if (CopyUntil(new[] { "<Option Name=\"ModelFile\">" }) == 0)
						{
							while (true)
							{
								// "<Data" matches the start of each Data element, and the closing
								// Option tag ends the collection.
								if (CopyUntil(new[] { "<Data", "</Option>" }) != 0) break;

								var file = modelFileBuffers[index++];
								if (file.Any())
								{
									// The detached element was written as "<Data />". After
									// "<Data" has been copied, its remaining three characters are
									// skipped and replaced by '>', the Base64 text and a closing
									// tag. An empty buffer leaves the self-closing element as it
									// was, and Load reads it as a zero-length file.
									reader.Read(); reader.Read(); reader.Read(); // skip " />"
									writer.Write('>');
									var outBuffer = new char[32 * 1024];
									// 24 KiB of bytes encode to exactly 32768 Base64 characters
									// without padding, so the chunks join into one valid string
									// and match the decoding chunk size in Load. Example: 50,000
									// bytes give 32768 + 32768 + 1132 characters.
									for (var i = 0; i < file.Length; i += 24 * 1024)
									{
										var len = Convert.ToBase64CharArray(file, i, System.Math.Min(24 * 1024, file.Length - i), outBuffer, 0);
										writer.Write(outBuffer, 0, len);
									}
									writer.Write("</Data>");
								}
							}
						}
					}

					// Fewer Data elements than detached buffers means some model files were not
					// written.
					if (index < modelFileBuffers.Count)
					{
						throw new Exception("Serializing ModelFiles failed.");
					}
					writer.Flush();
				}
			}
			finally
			{
				// Runs even when the size check or serialization throws. It puts the detached
				// arrays, as they were after CompressIfPossible, back in the same order, so the
				// in-memory product has its data again.
				var index = 0;
				foreach (var p in modelFiles)
				{
					if (p.Options?.FirstOrDefault(x => x.Name == "ModelFile")?.Value is NamedByteDataCollection collection)
					{
						foreach (var data in collection)
						{
							data.Data = modelFileBuffers[index++];
						}
					}
				}
			}
		}

		/// <summary>
		/// Update some inconsistent caches after the deserialization of the object.
		/// </summary>
		public void UpdateAfterDeserialization()
		{
			// Migration: Set ResultType for saved ViewItemSettings
			foreach (var viewItemSetting in
				from x in this.Products
				from y in x.ProductParts.OfType<ProductViewSetting>()
				from z in y.ViewSettings
				from zz in z.ViewItemSettings
				where zz.ResultType == ResultViewType.SpectrumArray
				select zz)
			{
				// Converts SpectrumArray view items to Spectrum. This runs before the Settings
				// creation below, so new settings are created for Spectrum.
				viewItemSetting.ResultType = ResultViewType.Spectrum;
			}

			foreach (var viewItemSetting in
				from x in this.Products
				from y in x.ProductParts.OfType<ProductViewSetting>()
				from z in y.ViewSettings
				from zz in z.ViewItemSettings
				where zz.Settings == null
				select zz)
			{
				// Items without Settings get defaults built from their result type.
				viewItemSetting.Settings = viewItemSetting.ResultType.CreateViewItemSetting();
			}

			foreach (var trend in
				(from x in this.Products
				from y in x.ProductParts.OfType<ProductViewSetting>()
				from z in y.ViewSettings
				from zz in z.ViewItemSettings
				select zz.Settings).OfType<DoubleViewItemSettings>())
			{
				// Each step checks the version and raises it, so settings at version 1 pass
				// through every later step in sequence.
				if (trend.Version < 2)
				{
					if (trend.Trend_Duration != null)
					{
						trend.Trend_Duration2.TrendDurationMode = TrendDurationMode.Time;
						trend.Trend_Duration2.FixedValueMs = trend.Trend_Duration.Value;
					}
					trend.Version = 2;
				}

				if (trend.Version < 3)
				{
					// A user-defined axis scale is built from the old bounds, sorted into min and
					// max. A missing bound counts as 0. Example: MinY null and MaxY -5 give the
					// range -5 to 0.
					trend.Trend_YAxisScale = trend.Trend_MinY != null || trend.Trend_MaxY != null
						? new AxisScale(AxisScaleMode.UserDefined, System.Math.Min(trend.Trend_MinY.GetValueOrDefault(), trend.Trend_MaxY.GetValueOrDefault()), System.Math.Max(trend.Trend_MinY.GetValueOrDefault(), trend.Trend_MaxY.GetValueOrDefault()))
						: new AxisScale();
					trend.Trend_MinY = null;
					trend.Trend_MaxY = null;
					trend.Version = 3;
				}

				if (trend.Version < 4)
				{
					var themeValueBox = new Theme2(ThemeType.Individual, nameof(DoubleViewItemSettings) + "." + "Value");
					// The old font-size properties become theme override keys, and the serialized
					// local values replace them.
					MigrateToTheme(trend, nameof(DoubleViewItemSettings.Value_TitleFontSize), themeValueBox, "ValueBoxTitleFontSize");
					trend.ValueThemeOverrides = themeValueBox.GetSerializedDictionaryWithLocalValues(true);
					var themeTrendChart = new Theme2(ThemeType.Individual, nameof(DoubleViewItemSettings) + "." + "Trend");
					MigrateToTheme(trend, nameof(DoubleViewItemSettings.Trend_TitleFontSize), themeTrendChart, "TrendChart.TitleFontSize");
					MigrateToTheme(trend, nameof(DoubleViewItemSettings.Trend_LabelFontSize), themeTrendChart, "TrendChart.LabelFontSize");
					trend.TrendThemeOverrides = themeTrendChart.GetSerializedDictionaryWithLocalValues(true);
					trend.Version = 4;
				}

				if (trend.Version < 5)
				{
					// Use nameof for ValueBox.
					trend.ValueThemeOverrides = trend.ValueThemeOverrides?.Replace("ValueBox", "DoubleBox" + ".");
					trend.Version = 5;
				}
			}

			foreach (SpectrumViewItemSettings spectrumViewItemSettings in
				from x in this.Products
				from y in x.ProductParts.OfType<ProductViewSetting>()
				from z in y.ViewSettings
				from zz in z.ViewItemSettings
				where zz.Settings is SpectrumViewItemSettings
				select zz.Settings)
			{
				if (spectrumViewItemSettings.Version < 2)
				{
					// No change, only imcrease visability.
					spectrumViewItemSettings.Version = 2;
				}
				if (spectrumViewItemSettings.Version < 3)
				{
					spectrumViewItemSettings.XAxisScale = spectrumViewItemSettings.Value_MinX != null || spectrumViewItemSettings.Value_MaxX != null
						? new AxisScale(AxisScaleMode.UserDefined, System.Math.Min(spectrumViewItemSettings.Value_MinX.GetValueOrDefault(), spectrumViewItemSettings.Value_MaxX.GetValueOrDefault()), System.Math.Max(spectrumViewItemSettings.Value_MinX.GetValueOrDefault(), spectrumViewItemSettings.Value_MaxX.GetValueOrDefault()))
						: new AxisScale();
					spectrumViewItemSettings.YAxisScale = spectrumViewItemSettings.Value_MinY != null || spectrumViewItemSettings.Value_MaxY != null
						? new AxisScale(AxisScaleMode.UserDefined, System.Math.Min(spectrumViewItemSettings.Value_MinY.GetValueOrDefault(), spectrumViewItemSettings.Value_MaxY.GetValueOrDefault()), System.Math.Max(spectrumViewItemSettings.Value_MinY.GetValueOrDefault(), spectrumViewItemSettings.Value_MaxY.GetValueOrDefault()))
						: new AxisScale();
					spectrumViewItemSettings.Value_MinX = null;
					spectrumViewItemSettings.Value_MaxX = null;
					spectrumViewItemSettings.Value_MinY = null;
					spectrumViewItemSettings.Value_MaxY = null;
					spectrumViewItemSettings.Version = 3;
				}
				if (spectrumViewItemSettings.Version < 4)
				{
					var theme = new Theme2(ThemeType.Individual, nameof(SpectrumViewItemSettings));
					MigrateToTheme(spectrumViewItemSettings, "TitleFontSize", theme, "SpectrumChart.TitleFontSize");
					// A single label font size feeds both the label key and the legend key.
					MigrateToTheme(spectrumViewItemSettings, "LabelFontSize", theme, "SpectrumChart.LabelFontSize", "SpectrumChart.LegendFontSize");
					MigrateToTheme(spectrumViewItemSettings, nameof(SpectrumViewItemSettings.InformationLabelFontSize), theme, "SpectrumChart.InformationLabelFontSize");
					spectrumViewItemSettings.ThemeOverrides = theme.GetSerializedDictionaryWithLocalValues(true);
					spectrumViewItemSettings.Version = 4;
				}

				if (spectrumViewItemSettings.Version < 5)
				{
					// Use nameof for SpectrumChart.
					spectrumViewItemSettings.ThemeOverrides = spectrumViewItemSettings.ThemeOverrides?.Replace("SpectrumChart" + ".", "Spectrum" + ".");
					spectrumViewItemSettings.Version = 5;
				}

				if (spectrumViewItemSettings.Version < 6)
				{
					// Standard is -1 for visability.
					if (spectrumViewItemSettings.Decimals == 0)
					{
						spectrumViewItemSettings.Decimals = -1;
					}
					// Check against old standard.
					if (spectrumViewItemSettings.DeltaDecimals == 1)
					{
						spectrumViewItemSettings.DeltaDecimals = -1;
					}

					spectrumViewItemSettings.Version = 6;
				}
			}

			foreach (StringViewItemSettings stringViewItemSettings in
				from x in this.Products
				from y in x.ProductParts.OfType<ProductViewSetting>()
				from z in y.ViewSettings
				from zz in z.ViewItemSettings
				where zz.Settings is StringViewItemSettings
				select zz.Settings)
			{
				// Runs at most once, because Version is set to 2 inside the loop.
				while (stringViewItemSettings.Version < 2)
				{
					var theme = new Theme2(ThemeType.Individual, nameof(StringViewItemSettings));
					MigrateToTheme(stringViewItemSettings, nameof(StringViewItemSettings.Value_TitleFontSize), theme, "StringResultTitleFontSize");
					MigrateToTheme(stringViewItemSettings, nameof(StringViewItemSettings.Value_Color), theme, "StringResultColor");
					MigrateToTheme(stringViewItemSettings, nameof(StringViewItemSettings.Value_BackgroundColor), theme, "StringResultBackgroundColor");
					MigrateToTheme(stringViewItemSettings, nameof(StringViewItemSettings.Value_BorderColor), theme, "StringResultBorderColor");
					MigrateToTheme(stringViewItemSettings, nameof(StringViewItemSettings.Value_TitleColor), theme, "StringResultTitleColor");
					MigrateToTheme(stringViewItemSettings, nameof(StringViewItemSettings.Value_TitleBackgroundColor), theme, "StringResultTitleBackgroundColor");
					stringViewItemSettings.ThemeOverrides = theme.GetSerializedDictionaryWithLocalValues(true);
					stringViewItemSettings.Version = 2;
				}

				if (stringViewItemSettings.Version < 3)
				{
					// Use nameof for StringResult.
					if (stringViewItemSettings.ThemeOverrides != null)
					{
						// The lookahead inserts a dot only where "StringResult" is followed by a
						// character other than a dot. Example: "StringResultColor" becomes
						// "StringResult.Color", while "StringResult.Color" stays unchanged.
						stringViewItemSettings.ThemeOverrides = new System.Text.RegularExpressions.Regex("StringResult"+@"(?=[^\.])").Replace(stringViewItemSettings.ThemeOverrides, "StringResult" + ".");
					}

					stringViewItemSettings.Version = 3;
				}
			}

			foreach (ViewItemSetting viewItemSetting in
				from x in this.Products
				from y in x.ProductParts.OfType<ProductViewSetting>()
				from z in y.ViewSettings
				from zz in z.ViewItemSettings
				select zz)
			{
				// Repeats the SpectrumArray rename on every item, and turns Value items with
				// ShowTrend into Trend items.
				if (viewItemSetting.ResultType == ResultViewType.SpectrumArray)
				{
					viewItemSetting.ResultType = ResultViewType.Spectrum;
				}
				else if (viewItemSetting.ResultType == ResultViewType.Value && viewItemSetting.ShowTrend)
				{
					viewItemSetting.ResultType = ResultViewType.Trend;
				}
			}

			foreach (var viewSetting in
				from x in this.Products
				from y in x.ProductParts.OfType<ProductViewSetting>()
				where y.WindowSettings != null
				select y)
			{
				// Keeps only the first window setting on monitor 0 and removes the other windows
				// on that monitor. Windows on other monitors are not touched.
				var mainWindowSetting = viewSetting.WindowSettings.FirstOrDefault(x => x.MonitorIndex == 0);
				foreach (var window in viewSetting.WindowSettings.Where(x => x.MonitorIndex == 0 && x != mainWindowSetting).ToList())
				{
					viewSetting.WindowSettings.Remove(window);
				}
			}

			foreach (var calcDesc in
				from x in this.Products
				from y in x.ProductParts.OfType<ProductCalculationSetting>()
				from z in y.CalculationDescriptions
				where z.CalculationType == "ProcessCababilityIndex"
				select z)
			{
				// Merges ItemCountMax into ElementCount. If both exist, ElementCount takes the
				// value and ItemCountMax is removed; if only ItemCountMax exists, it is renamed.
				var countMax = calcDesc.Options.FirstOrDefault(x => x.Name == "ItemCountMax");
				var countMin = calcDesc.Options.FirstOrDefault(x => x.Name == "ElementCount");
				if (countMax != null)
				{
					if (countMin != null)
					{
						countMin.Value = countMax.Value;
						((PropertyCollection)calcDesc.Options).Remove(countMax);
					}
					else
					{
						countMax.Name = "ElementCount";
					}
				}
			}

			foreach (var product in Products)
			{
				// Only the first calculation setting of each product is migrated here.
				var calcSetting = product.ProductParts.OfType<ProductCalculationSetting>().FirstOrDefault();
				if (calcSetting != null)
				{
					foreach (var colorcd in calcSetting.CalculationDescriptions.Where(x => x.CalculationType == "Color"))
					{
						foreach (var output in colorcd.Outputs.Where(x => x.Output != null))
						{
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
					foreach (var filmcd in calcSetting.CalculationDescriptions.Where(x => x.CalculationType == "FilmLayerThickness"))
					{
						// ToList allows outputs to be removed while iterating. Example: "Layer 1
						// Geometrical" becomes "Thickness Layer 1" with the unit µm, while outputs
						// ending in " Optical" are dropped.
						foreach (var output in filmcd.Outputs.Where(x => x.Output != null).ToList())
						{
							var label = output.Output.ResultLabel;
							if (label.EndsWith(" Optical"))
							{
								filmcd.Outputs.Remove(output);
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
			}

			foreach (var product in Products)
			{
				foreach (var setting in product.ProductParts.OfType<ProductPatternSetting>())
				{
					foreach (var chamPattern in setting.ChamberPatternSettings)
					{
						foreach (var patternSeq in chamPattern.PatternSequences)
						{
							foreach (var pattern in patternSeq.Patterns)
							{
								if (pattern.StartTrigger?.Info?.Name == "OPC")
								{
									// Old trigger names are replaced by the constant defined on
									// ProductPatternSetting.
									pattern.StartTrigger.Info.Name = ProductPatternSetting.OpcStartTriggerName;
								}
							}
						}
					}
				}
			}

			foreach (var product in Products)
			{
				foreach (var channelSetting in product.ProductParts.OfType<ProductChannelsSetting>().Where(x => x.MeasurementChannelConfigurations != null))
				{
					// Moves each ProfileName unit property onto the device configuration with the
					// same name, creating that device, and the list itself, when they are missing.
					// A channel configuration left without unit and channel properties is removed,
					// and an empty list becomes null.
					foreach (var mcc in channelSetting.MeasurementChannelConfigurations.Where(x => x.UnitProperties?["ProfileName"] != null).ToList())
					{
						var device = channelSetting.DeviceConfigurations?.FirstOrDefault(x => x.DeviceName == mcc.UnitName);
						if (device == null)
						{
							device = new DeviceConfiguration { DeviceName = mcc.UnitName };
							if (channelSetting.DeviceConfigurations == null) channelSetting.DeviceConfigurations = new DeviceConfigurationList();
							channelSetting.DeviceConfigurations.Add(device);
						}
						var profile = mcc.UnitProperties["ProfileName"];
						device.ActiveProfileName = (string)profile.Value;
						mcc.UnitProperties.Remove(profile);
						if (!mcc.UnitProperties.Any() && mcc.ChannelProperties?.Any() != true) channelSetting.MeasurementChannelConfigurations.Remove(mcc);
					}
					if (!channelSetting.MeasurementChannelConfigurations.Any())
					{
						channelSetting.MeasurementChannelConfigurations = null;
					}
				}
			}
		}

		private static void MigrateToTheme(ViewItemSettingBase setting, string propertyName, Theme3Base theme, params string[] themeKeys)
		{
			// Forwards to MigrateViewSetting.ToTheme. Several theme keys can receive the value of
			// one property.
			MigrateViewSetting.ToTheme(setting, propertyName, theme, themeKeys);
		}

		/// <summary>
		/// Get <see cref="ResultDescription"/> by key.
		/// </summary>
		/// <param name="key"></param>
		public ResultDescription GetResultDescription(Guid key)
		{
			// Rebuilds the full result list on each call and searches it linearly; returns null
			// when no output has the ID.
			return GetResultDescriptions().FirstOrDefault(rd => rd.ResultID == key);
		}
	}
}
