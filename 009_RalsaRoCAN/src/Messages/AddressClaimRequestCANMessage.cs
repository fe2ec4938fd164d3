/*
 * Address claim request that, when given reference data, marks an incoming frame valid only if its
 * first four data bytes match that data, and copies the reference into Data when serialized.
 */
using System;

namespace RalsaRo.CAN.Messages
{
    public class AddressClaimRequestCANMessage : CANMessageBase
    {
        /// <summary>
        /// Reference bytes. They are null for requests built with the four-argument constructor;
        /// then every request counts as valid and OnUpdate leaves Data as it is.
        /// </summary>
        private readonly byte[] _validAddressClaimRequestData;

        public AddressClaimRequestCANMessage(byte priority, uint pgn, byte source, byte[] data)
            : base(priority, pgn, source, data)
        {

        }

        public AddressClaimRequestCANMessage(byte priority, uint pgn, byte source, byte[] data, byte[] referenceData)
            : base(priority, pgn, source, data)
        {
            _validAddressClaimRequestData = referenceData;
            // The base constructor already ran OnParse before this field was set, so validation is
            // repeated now with the reference in place.
            OnParse();
        }

        protected override void OnParse()
        {
            bool valid = true;

            if (_validAddressClaimRequestData != null)
            {
                // Only the first four bytes are compared, so both arrays need at least four; any
                // mismatch makes the request invalid.
                for (var i = 0; i < 4; i++)
                {
                    if (Data[i] != _validAddressClaimRequestData[i])
                    {
                        valid = false;
                    }
                }
            }

            IsValid = valid;
        }

        protected override void OnUpdate()
        {
            if (_validAddressClaimRequestData != null)
            {
                Array.Copy(_validAddressClaimRequestData, Data, _validAddressClaimRequestData.Length);
            }
        }

        public bool IsValid { get; private set; }

        public override string ToString()
        {
            return $"{base.ToString()} [Address claim request | Valid: {IsValid}]";
        }
    }
}
