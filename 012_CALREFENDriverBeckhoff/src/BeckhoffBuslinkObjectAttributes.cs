/*
 * Bus object attributes extended with a clamp number, a port number and a subkey. Clone copies
 * these three and then calls the inherited Copy with the new object. ToString appends each of them
 * to the base text only when it is set; for example, clamp 3 and port 1 with no subkey give
 * "<base>.Clamp_3.Port_1".
 */
using CALREFEN.Common;

namespace CALREFEN.Driver.Beckhoff
{
    public class BeckhoffBuslinkObjectAttributes : BuslinkObjectAttributes, ICloneable<BeckhoffBuslinkObjectAttributes>
    {
        public uint ClampNumber { get; set; }
        public uint PortNumber { get; set; }
        public string Subkey { get; set; }

        public new BeckhoffBuslinkObjectAttributes Clone()
        {
            var resultAttributes = new BeckhoffBuslinkObjectAttributes
            {
                ClampNumber = ClampNumber,
                PortNumber = PortNumber,
                Subkey = Subkey,
            };
            Copy(resultAttributes);
            return resultAttributes;
        }

        public override string ToString()
        {
            string result = base.ToString();
            // Zero is treated as unset and left out of the text, as is a null or empty subkey.
            if (ClampNumber > 0)
            {
                result += $".Clamp_{ClampNumber}";
            }

            if (PortNumber > 0)
            {
                result += $".Port_{PortNumber}";
            }

            if (!string.IsNullOrEmpty(Subkey))
            {
                result += "." + Subkey;
            }

            return result;
        }
    }
}
