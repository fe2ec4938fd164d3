/*
 * Reads and writes a list of Spectrum items as a binary block made of a version number, an item
 * count, and then each spectrum in order through Spectrum.Save and Spectrum.Load. Load rejects any
 * version other than BinaryFileVersion by throwing InvalidDataException before it reads the count.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using System.Collections.Generic;
using System.IO;

namespace CALREFEN.Common.Data
{
    public class SpectrumCollection : ComponentCollection<Spectrum>
    {
        public const uint BinaryFileVersion = 1;

        public SpectrumCollection()
        {

        }

        public SpectrumCollection(IEnumerable<Spectrum> components) : base(components)
        {

        }

        public static SpectrumCollection Load(BinaryReader reader)
        {
            var version = reader.ReadUInt32();

            if (version != BinaryFileVersion)
                throw new InvalidDataException($"Unsupported BinaryFileVersion of {nameof(SpectrumCollection)}.");

            var spectral = new SpectrumCollection();
            // The count is read as Int32 because Save writes the Int32 Count property, so the
            // field order and types here must stay the same as in Save.
            var channelCount = reader.ReadInt32();
            for (var sourceIndex = 0; sourceIndex < channelCount; sourceIndex++)
            {
                spectral.Add(Spectrum.Load(reader));
            }

            return spectral;
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(BinaryFileVersion);
            writer.Write(Count);
            // Spectra are written in collection order, and Load adds them back in that same order,
            // so indexes survive a save and load.
            foreach (var spectrum in Items)
            {
                spectrum.Save(writer);
            }
        }

    }
}
