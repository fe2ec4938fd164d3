using System;
using CALREFEN.Common;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// This exception is thrown, if any error occurs while a spectrum source which
    /// cannot operate independently gets spectrum data from another channel.
    /// A calculation error or other process errors can be the cause of this exception.
    /// </summary>
    /// <remarks>
    /// If the calculation error is based on a max overflow situation, there is a
    /// special exception of type <see cref="MissingInternalMaximumReferenceException"/>.
    /// </remarks>
    public class ProgrammableChannelException : DataServiceException
    {
        /// <summary>
        /// Gets or sets the spectrum source id (<see cref="Guid.Empty"/> if none).
        /// </summary>
        /// <value>
        /// The spectrum source identifier.
        /// </value>
        public Guid SpectrumSourceId { get; set; }

        /// <summary>
        /// Constructor taking an info (reason), and a potential running process and
        /// the source and target channel, which caused this exception.
        /// This is for internal use.
        /// </summary>
        /// <param name="info">The reason for this error and the information for the end user.</param>
        /// <param name="channelId">The target channel, which caused this exception.</param>
        /// <param name="processId">The potential running process, which caused this exception.</param>
        public ProgrammableChannelException(string info, Guid channelId, Guid processId)
            : base(info, processId, channelId)
        {
        }

        /// <summary>
        /// Constructor taking an info (reason), a potential running process, the source and target channel
        /// and the id of the spectrum source all channels deliver data from.
        /// This is for internal use.
        /// </summary>
        /// <param name="info">The reason for this error and the information for the end user.</param>
        /// <param name="channelId">The target channel, which caused this exception.</param>
        /// <param name="processId">The potential running process, which caused this exception.</param>
        /// <param name="spectrumSourceId">The source of the spectrum data delivered by the channels.</param>
        public ProgrammableChannelException(string info, Guid channelId, Guid processId, Guid spectrumSourceId)
            : base(info, processId, channelId)
        {
            // Only this constructor sets SpectrumSourceId; the others leave it Guid.Empty.
            SpectrumSourceId = spectrumSourceId;
        }

        /// <summary>
        /// Constructor taking an guid, a reason for this error and the name of the func, which raised it.
        /// </summary>
        /// <param name="guid">The guid which shows up on update with <paramref name="reason"/>.</param>
        /// <param name="reason">The reason, which explains, why this object cannot be used.</param>
        /// <param name="name">The name of the func (in "">[name]: [reason]").</param>
        public ProgrammableChannelException(Guid guid, string reason, string name) 
            : base(string.Format("Calculation error at '{0}': {1}".Localize(), name ?? guid.ToString(), reason), guid)
        {
        }
    }
}
