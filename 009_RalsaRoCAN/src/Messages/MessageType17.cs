/*
 * Converts an eight-character certificate ID to and from four payload bytes, with two special byte
 * patterns for factory and opal references. Each two-character pair, a letter from
 * AllowedCharacters plus a digit 1-9, maps to one byte through CertificateIdToByte and back
 * through ByteToCertificateId. The byte constructor checks for the special patterns before
 * decoding, and GetData checks the flags before validating the ID.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaRo.CAN.Messages.Constants;
using CALREFEN;

namespace RalsaRo.CAN.Messages {
    public class MessageType17 : IRalsaRoMessage {
        public MessageType17(byte[] data) {
            // All-zero and all-0xFF are tested first because neither is a valid pair byte: pairs
            // encode to 1..198, so decoding these patterns would throw.
            if (data[0] == 0 &&
                data[1] == 0 &&
                data[2] == 0 &&
                data[3] == 0) {
                this.CertificateId = null;
                this.IsFactoryReference = true;
                this.IsOpalReference = false;
            } else if (data[0] == 0xFF &&
                       data[1] == 0xFF &&
                       data[2] == 0xFF &&
                       data[3] == 0xFF) {
                this.CertificateId = null;
                this.IsFactoryReference = false;
                this.IsOpalReference = true;
            } else {
                // Any other payload that contains a 0 or a byte above 198 throws
                // ArgumentOutOfRangeException from ByteToCertificateId.
                this.CertificateId = MessageType17.ByteToCertificateId(data[0]) + MessageType17.ByteToCertificateId(data[1]) + MessageType17.ByteToCertificateId(data[2]) + MessageType17.ByteToCertificateId(data[3]);
                this.IsFactoryReference = false;
                this.IsOpalReference = false;
            }
        }

        /// <summary>
        /// Nothing is validated here; a malformed ID only fails when GetData is called.
        /// </summary>
        public MessageType17(string certificateId)
            : this(certificateId, false, false) {
        }

        #region Opal and Factory references

        /// <summary>
        /// Both properties build a new instance on each access. The private constructor takes the
        /// opal flag before the factory flag.
        /// </summary>
        public static MessageType17 OpalReference => new MessageType17(null, true, false);

        public static MessageType17 FactoryReference => new MessageType17(null, false, true);

        private MessageType17(string certificateId, bool isOpalReference, bool isFactoryReference) {
            this.CertificateId = certificateId;
            this.IsOpalReference = isOpalReference;
            this.IsFactoryReference = isFactoryReference;
        }

        #endregion

        public string CertificateId { get; private set; }
        public bool IsOpalReference { get; private set; }
        public bool IsFactoryReference { get; private set; }

        /// <summary>
        /// The array has 22 letters and omits I, J, O and Q. Each letter's index in this array is
        /// what gets encoded, so reordering it would change every byte.
        /// </summary>
        private static readonly char[] AllowedCharacters = new char[] {
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'K', 'L', 'M', 'N', 'P', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'
        };

        public RalsaRoMessageType Type => RalsaRoMessageType.Type17;

        public byte[] GetData() {
            if (this.IsFactoryReference) {
                return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00 };
            }
            if (this.IsOpalReference) {
                return new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };
            }

            if (this.CertificateId == null || this.CertificateId.Length != 8) {
                throw new System.Exception("Certificate ID " + this.CertificateId + " can not be converted.");
            }

            return new byte[]
            {
                MessageType17.CertificateIdToByte(this.CertificateId.Substring(0, 2)),
                MessageType17.CertificateIdToByte(this.CertificateId.Substring(2, 2)),
                MessageType17.CertificateIdToByte(this.CertificateId.Substring(4, 2)),
                MessageType17.CertificateIdToByte(this.CertificateId.Substring(6, 2)),
                0
            };
        }

        internal static byte CertificateIdToByte(string certificateId) {
            // The regex limits input to one uppercase letter and one digit 1-9, so no pair can
            // encode to 0. The next check also rejects the four omitted letters.
            if (!Regex.IsMatch(certificateId, "^[A-Z][1-9]$")) {
                throw new ArgumentOutOfRangeException("certificateId");
            }
            char firstChar = certificateId[0];
            if (!AllowedCharacters.Contains(firstChar)) {
                throw new ArgumentOutOfRangeException("certificateId");
            }
            int secondNumber = int.Parse(certificateId[1].ToString());
            // The byte is index * 9 + digit: 'C4' gives 2 * 9 + 4 = 22, 'A1' gives 1, and 'Z9'
            // gives 21 * 9 + 9 = 198.
            return (byte) (Array.IndexOf(AllowedCharacters, firstChar) * 9 + secondNumber);
        }

        internal static string ByteToCertificateId(byte input) {
            if (input == 0 || input > ((AllowedCharacters.Length - 1) * 9 + 9)) {
                throw new ArgumentOutOfRangeException("input");
            }

            // Inverts the encoding by working from input - 1: for 22, (21 % 9) + 1 = 4 and
            // floor(21 / 9) = 2, which gives 'C4'.
            int secondNumber = ((input - 1) % 9) + 1;
            int firstIndex = (int)Math.Floor((input - 1d) / 9d);

            return string.Format("{0}{1}", AllowedCharacters[firstIndex], secondNumber);
        }

        public override string ToString() {
            if (this.IsOpalReference) {
                return "Certificate ID: OPAL";
            }
            if (this.IsFactoryReference) {
                return "Certificate ID: Factory";
            }
            return "Certificate ID: " + this.CertificateId;
        }

    }
}
