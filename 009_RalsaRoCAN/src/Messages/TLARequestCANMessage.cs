/*
 * Request frame checked against reference bytes at construction: IsValid is true when no reference
 * is given or when the first four payload bytes match the reference.
 */
namespace RalsaRo.CAN.Messages
{
    public class TLARequestCANMessage : CANMessageBase
    {
       private readonly byte[] _validTLARequestData;
        // Constructor
        public TLARequestCANMessage(byte priority, uint pgn, byte source, byte[] data, byte[] referenceData)
            : base(priority, pgn, source, data)
        {
            _validTLARequestData = referenceData;
            // OnParse is called only after the reference is stored, because it reads
            // _validTLARequestData.
            OnParse();
        }

        // Properties
        public bool IsValid { get; private set; }

        // Methods
        protected override void OnParse()
        {
            IsValid = true;
            if (_validTLARequestData != null)
            {
                // Only the first four bytes are compared, so both arrays need at least four
                // elements; any mismatch clears IsValid, but the loop still finishes.
                for (int i = 0; i < 4; i++)
                {
                    if (Data[i] != _validTLARequestData[i])
                    {
                        IsValid = false;
                    }
                }
            }
        }

        protected override void OnUpdate(){}

        public override string ToString()
        {
            return string.Format("{0} [TLA request | Valid: {1}]", base.ToString(), IsValid);
        }
    }
}
