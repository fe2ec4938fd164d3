/*
 * Turns reference-condition requests from the referencing process into message box events. Each
 * overridden wait builds a MessageBoxEventArgs with a localized title and prompt, lets the
 * ShowMessageBox subscriber fill in its Response synchronously, and then either returns or throws.
 * The private helpers compose the prompt text, listing unit names one per line and adding the
 * certificate file name for reflection units. A suppress-dialogs flag in the context skips every
 * prompt, and the black-reference waits send transmission-capable units to the white transmission
 * prompt instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Process.Referencing
{
  public class EventReferenceConditionProvider : DefaultReferenceConditionProvider
  {
    /// <summary>
    /// Raised synchronously by every wait. The handler must block until the user answers and store
    /// the answer in Response, because the caller reads it as soon as Invoke returns.
    /// </summary>
    public event EventHandler<MessageBoxEventArgs> ShowMessageBox;

    protected override void WaitForTransmissionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
    {
      // The flag test is a full mask comparison, so a context that carries
      // SuppressReferenceConditionRequestDialogs among other flags still returns at once, without
      // asking and without throwing.
      if ( ( contextFlags & ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) ==
           ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) return;
      // Here the localized format is filled directly with string.Format, so the unit name is
      // inserted after translation; the other waits pass a LocalizableText instead.
      var messageBoxArgs = new MessageBoxEventArgs( "TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION".Localize(),
        string.Format( "MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION {0}".Localize(), spectralMeasurementUnit.Name ),
        MessageBoxButton.OKCancel, MessageBoxImage.Asterisk );
      // No custom labels and no help: the OKCancel button set yields localized OK and Cancel
      // labels and an empty HelpButton.
      messageBoxArgs.PrepareButtons( null, false );
      // With no subscriber nothing sets Response, so the null check below throws.
      ShowMessageBox?.Invoke( this, messageBoxArgs );

      var response = messageBoxArgs.Response;
      // A null Response is treated as the user input timing out and aborts referencing with an
      // ApplicationException. A cancelled response becomes an OperationCanceledException instead.
      if ( response == null )
        throw new ApplicationException( "REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText() );
      if ( response.IsCancelled ) throw new OperationCanceledException();
    }

    protected override void WaitForTransmissionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
    {
      if ( ( contextFlags & ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) ==
           ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) return;
      // GetTransmissionReferenceRequest picks the single or multiple wording by unit count and
      // lists the names one per line.
      var messageBoxArgs = new MessageBoxEventArgs( "TITLE_REFERENCE_WHITE_MANUAL_TRANSMISSION".Localize(),
        GetTransmissionReferenceRequest( measurementUnits ).Localize(), MessageBoxButton.OKCancel,
        MessageBoxImage.Asterisk );
      messageBoxArgs.PrepareButtons( null, false );
      ShowMessageBox?.Invoke( this, messageBoxArgs );
      var response = messageBoxArgs.Response;
      if ( response == null )
        throw new ApplicationException( "REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText() );
      if ( response.IsCancelled ) throw new OperationCanceledException();
    }

    protected override void WaitForReflectionWhite(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
    {
      if ( ( contextFlags & ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) ==
           ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) return;
      // White reflection prompts name the maximum certificate of a reflection unit, when that
      // certificate has data.
      var messageBoxArgs = new MessageBoxEventArgs( "TITLE_REFERENCE_WHITE_MANUAL".Localize(),
        GetReflectionReferenceRequest( spectralMeasurementUnit, true ).Localize(), MessageBoxButton.OKCancel,
        MessageBoxImage.Asterisk );
      messageBoxArgs.PrepareButtons( null, false );
      ShowMessageBox?.Invoke( this, messageBoxArgs );
      var response = messageBoxArgs.Response;
      if ( response == null )
        throw new ApplicationException( "REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText() );
      if ( response.IsCancelled ) throw new OperationCanceledException();
    }

    protected override void WaitForReflectionWhiteMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
    {
      if ( ( contextFlags & ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) ==
           ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) return;
      var messageBoxArgs = new MessageBoxEventArgs( "TITLE_REFERENCE_WHITE_MANUAL".Localize(),
        GetReflectionReferenceRequest( measurementUnits, true ).Localize(), MessageBoxButton.OKCancel,
        MessageBoxImage.Asterisk );
      messageBoxArgs.PrepareButtons( null, false );
      ShowMessageBox?.Invoke( this, messageBoxArgs );
      var response = messageBoxArgs.Response;
      if ( response == null )
        throw new ApplicationException( "REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText() );
      if ( response.IsCancelled ) throw new OperationCanceledException();
    }

    protected override void WaitForBlack(ISpectralMeasurementUnit spectralMeasurementUnit, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
    {
      if ( ( contextFlags & ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) ==
           ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) return;
      //if it specifies transmission results, assume transmission measurement
      if ( spectralMeasurementUnit.SupportResultValuesFor( SpectralMeasurementChannelType.NegativeTransmission ) > 0 &&
           spectralMeasurementUnit.SupportResultValuesFor( SpectralMeasurementChannelType.PositiveTransmission ) > 0 )
      {
        // Both transmission channel types must report a positive count; a unit supporting only one
        // of them falls through to the black reflection prompt. Transmission units therefore see
        // the white transmission prompt rather than a black one.
        WaitForTransmissionWhite( spectralMeasurementUnit, cancellationToken, contextFlags );
        return;
      }

      var messageBoxArgs = new MessageBoxEventArgs( "TITLE_REFERENCE_BLACK_MANUAL".Localize(),
        GetReflectionReferenceRequest( spectralMeasurementUnit, false ).Localize(), MessageBoxButton.OKCancel,
        MessageBoxImage.Asterisk );
      messageBoxArgs.PrepareButtons( null, false );
      ShowMessageBox?.Invoke( this, messageBoxArgs );
      var response = messageBoxArgs.Response;
      // Unlike the other waits, a missing response here throws an OperationCanceledException
      // carrying the timeout text, so it is caught wherever OperationCanceledException is caught.
      if ( response == null )
        throw new OperationCanceledException( "REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText() );
      if ( response.IsCancelled ) throw new OperationCanceledException();
    }

    protected override void WaitForBlackMultiple(IEnumerable<ISpectralMeasurementUnit> measurementUnits, CancellationToken cancellationToken, ReferencingServiceExecutionContextFlags contextFlags)
    {
      if ( ( contextFlags & ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) ==
           ReferencingServiceExecutionContextFlags.SuppressReferenceConditionRequestDialogs ) return;
      //if it specifies transmission results, assume transmission measurement
      var first = measurementUnits?.FirstOrDefault();
      // Only the first unit decides between transmission and reflection wording; a null or empty
      // sequence skips the redirect.
      if ( null != first && first.SupportResultValuesFor( SpectralMeasurementChannelType.NegativeTransmission ) > 0 &&
           first.SupportResultValuesFor( SpectralMeasurementChannelType.PositiveTransmission ) > 0 )
      {
        WaitForTransmissionWhiteMultiple( measurementUnits, cancellationToken, contextFlags );
        return;
      }

      var messageBoxArgs = new MessageBoxEventArgs( "TITLE_REFERENCE_BLACK_MANUAL".Localize(),
        GetReflectionReferenceRequest( measurementUnits, false ).Localize(), MessageBoxButton.OKCancel,
        MessageBoxImage.Asterisk );
      messageBoxArgs.PrepareButtons( null, false );
      ShowMessageBox?.Invoke( this, messageBoxArgs );
      var response = messageBoxArgs.Response;
      if ( response == null )
        throw new ApplicationException( "REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText() );
      if ( response.IsCancelled ) throw new OperationCanceledException();
    }

    #region private methods

    /// <summary>
    /// The units are enumerated twice, once for the names and once for Count, so the sequence must
    /// yield the same items both times. Zero or one unit uses the single wording. For example,
    /// units A and B give the multiple key, with A and B on separate lines.
    /// </summary>
    private static LocalizableText GetTransmissionReferenceRequest( IEnumerable<ISpectralMeasurementUnit> measurementUnits )
    {
      var names = string.Join( Environment.NewLine, measurementUnits.Select( m => m.Name ) );
      return measurementUnits.Count() <= 1
        ? new LocalizableText( "MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION {0}", names )
        : new LocalizableText( "MESSAGE_REFERENCE_WHITE_MANUAL_TRANSMISSION_MULTIPLE {0}", names );
    }

    /// <summary>
    /// For exactly one unit, this defers to the single overload so the certificate fills its own
    /// placeholder. Otherwise each name carries its certificate in parentheses: a reflection unit
    /// R1 whose maximum certificate is named certs/tile.cal appears as "R1 (tile)" in a white
    /// prompt. Zero units give the multiple wording with an empty list.
    /// </summary>
    private static LocalizableText GetReflectionReferenceRequest( IEnumerable<ISpectralMeasurementUnit> measurementUnits, bool white )
    {
      if ( measurementUnits.Count() == 1 ) return GetReflectionReferenceRequest( measurementUnits.First(), white );
      var names = string.Join( Environment.NewLine, measurementUnits.Select( m =>
       {
         var name = m.Name;
         if ( m is IReflectionMeasurementUnit reflectionMeasurementUnit )
         {
           var namedByteData = white ? reflectionMeasurementUnit.MaximumCertificateData
             : reflectionMeasurementUnit.MinimumCertificateData;
           // Units without certificate data, and non-reflection units, show the bare name; only
           // the file name without folder or extension is appended.
           if ( NamedByteData.HasData( namedByteData ) )
             name += " (" + Path.GetFileNameWithoutExtension( namedByteData.Name ) + ")";
         }
         return name;
       } ) );
      return new LocalizableText( white
        ? "MESSAGE_REFERENCE_WHITE_MANUAL_MULTIPLE {0}"
        : "MESSAGE_REFERENCE_BLACK_MANUAL_MULTIPLE {0}", names );
    }

    private static LocalizableText GetReflectionReferenceRequest( ISpectralMeasurementUnit measurementUnit, bool white )
    {
      // This stays empty for non-reflection units, or when the chosen certificate (maximum for
      // white, minimum for black) has no data.
      var certificateName = string.Empty;
      if ( measurementUnit is IReflectionMeasurementUnit reflectionMeasurementUnit )
      {
        var namedByteData = white ? reflectionMeasurementUnit.MaximumCertificateData
          : reflectionMeasurementUnit.MinimumCertificateData;
        if ( NamedByteData.HasData( namedByteData ) )
          certificateName = Path.GetFileNameWithoutExtension( namedByteData.Name );
      }

      string format;
      // The {0}{1} key is used only when a certificate name exists. Both arguments are passed
      // either way, and with the {0} key the empty name has no placeholder to fill.
      if ( white )
        format = string.IsNullOrEmpty( certificateName )
          ? "MESSAGE_REFERENCE_WHITE_MANUAL {0}"
          : "MESSAGE_REFERENCE_WHITE_MANUAL {0}{1}";
      else
        format = string.IsNullOrEmpty( certificateName )
          ? "MESSAGE_REFERENCE_BLACK_MANUAL {0}"
          : "MESSAGE_REFERENCE_BLACK_MANUAL {0}{1}";

      return new LocalizableText( format, measurementUnit.Name, certificateName );
    }

    #endregion
  }
}
