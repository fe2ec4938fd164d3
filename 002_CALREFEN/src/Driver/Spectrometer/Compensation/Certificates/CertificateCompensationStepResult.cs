/*
 * Carries a compensation step's output spectra together with the name and values of the
 * certificate that the step applied.
 */
#region


#endregion

namespace CALREFEN.Driver.Spectrometer.Compensation.Certificates
{
	public class CertificateCompensationStepResult : CompensationStepResult, ICertificateCompensationStepResult
	{
		public CertificateCompensationStepResult(ICompensationStep sourceStep, string certificateName, double[] certificateValues) : base(sourceStep)
		{
			Name        = certificateName;
			// The caller's array reference is kept as is, so later changes to that array show
			// through Certificate.
			Certificate = certificateValues;
		}

		#region ICertificateCompensationStepResult Members

		public string   Name        { get; }
		public double[] Certificate { get; }

		#endregion
	}
}
