namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.PredictionEngine
{
	using System;
	using System.ComponentModel;

	using CALREFEN.Extensions;

	/// <summary>
	/// Codes reported by the prediction engine. Negative values are licensing failures, zero is
	/// OLP_OK and positive values are engine errors. A test such as "code != OLP_OK" therefore
	/// catches both licensing and engine failures. Every member has an explicit number, and the
	/// numbering has gaps (for example 4 to 9 and 41 to 48). Adding or reordering members must
	/// never change an existing number, because an integer code cast to this enum relies on it. An
	/// integer with no matching member still casts, but Enum.IsDefined returns false for it, so
	/// look-ups by value need a fallback. Licensing codes appear in two regions: -4 to -1 and 55 to
	/// 56. A licensing check must cover both ranges, not just the negative ones. The Description
	/// attribute holds the text shown for each code. Changing that text alters what users see, but
	/// it does not change the code.
	/// </summary>
	public	enum UnscramblerXPredictionEngineErrorCode
	{
		#region Licensing

		/// <summary>
		/// The Unscrambler X, local date settings
		/// changed since the last license validation or file signed with (feature) license.
		/// </summary>
		[Description( "System date change detected.")]
		OLPERR_LIC_DATE = -4,

		/// <summary>
		/// License file is missing or we could not write it.
		/// For ASP.NET it is necessary that the Everywhere license is stored
		/// in ASP.NET Temporary folder.	
		/// </summary>
		[Description( "License file missing or write error.")]
		OLPERR_LIC_MISSING = -3,

		/// <summary>
		/// In invalid license file (key) or file signed with (feature) license 
		/// or special executable used.
		/// </summary>
		[Description( "Invalid license file (key).")]
		OLPERR_LIC_INVALID = -2,

		/// <summary>
		/// License ran out of time.
		/// </summary>
		[Description( "License expired.")]
		OLPERR_LIC_EXPIRED = -1,

		#endregion

		#region OSC Frame

		/// <summary>
		/// No error.
		/// </summary>
		[Description( "No Error.")]
		OLP_OK = 0,

		/// <summary>
		/// Internal error.
		/// </summary>
		[Description( "Internal Error.")]
		OLPERR_INTERNAL = 1,

		/// <summary>
		/// Cannot create object handle
		/// </summary>
		[Description( "Cannot create object handle.")]
		OLPERR_OUTOFHANDLES = 2,

		/// <summary>
		/// Out of memory.
		/// </summary>
		[Description( "Not enough memory available.")]
		OLPERR_OUTOFMEMORY = 3,

		/// <summary>
		/// Bad handle.
		/// </summary>
		[Description( "Bad or unknown handle specified.")]
		OLPERR_BADHANDLE = 10,

		/// <summary>
		/// Null pointer where required.
		/// </summary>
		[Description( "A required pointer parameter was null.")]
		OLPERR_NULL_POINTER = 11,

		/// <summary>
		/// Invalid Parameter value.
		/// </summary>
		[Description( "Parameter value not valid.")]
		OLPERR_INVALID_VALUE = 12,

		/// <summary>
		/// Level to high.
		/// </summary>
		[Description( "Result level value too high or low.")]
		OLPERR_RESLEVEL_RANGE = 13,

		/// <summary>
		/// Pretreat param.
		/// </summary>
		[Description( "Pretreatment parameter missing or wrong.")]
		OLPERR_PRETREAT_PARAM = 14,

		/// <summary>
		/// Error submodel.
		/// </summary>
		[Description( "Error in MSC/EMSC/OSC files.")]
		OLPERR_SUBMODEL_ERROR = 15,

		/// <summary>
		/// Pretreatment not supported.
		/// </summary>
		[Description( "Pretreatment not supported.")]
		OLPERR_PRETREAT_ERROR = 16,

		/// <summary>
		/// Wrong file type.
		/// </summary>
		[Description( "Bad file type specified.")]
		OLPERR_FILE_TYPE = 30,

		/// <summary>
		/// Error in file load / save.
		/// </summary>
		[Description( "Error during file I/O.")]
		OLPERR_FILE = 31,

		/// <summary>
		/// Error find temp location.
		/// </summary>
		[Description( "Unable to create/access temporary location.")]
		OLPERR_TEMP_ERROR = 32,

		/// <summary>
		/// Cannot get variable name.
		/// </summary>
		[Description( "Required variable name not found.")]
		OLPERR_VARNAME = 33,

		/// <summary>
		/// Invalid model file.
		/// </summary>
		[Description( "Invalid model file.")]
		OLPERR_INVALID_MODEL = 34,

		/// <summary>
		/// No model was selected for the result.
		/// </summary>
		[Description( "No model has been selected.")]
		OLPERR_NO_MODEL = 35,

		/// <summary>
		/// Password error while loading *.unp.
		/// </summary>
		[Description( "Project file failed to open due to wrong password.")]
		OLPERR_PASSWORD = 36,

		/// <summary>
		/// Other load error.
		/// </summary>
		[Description( "Project file failed to open.")]
		OLPERR_LOAD_FAIL = 37,

		/// <summary>
		/// Variable name exceed the length & has been truncated.
		/// </summary>
		[Description( "Variable name truncated due to in sufficient buffer length.")]
		ERR_TRUNCATED = 38,

		/// <summary>
		/// Init of model by OSC or job project failed, e.g. data structure problems.
		/// </summary>
		[Description( "Init of model failed.")]
		ERR_NO_INITMODEL = 39,

		/// <summary>
		/// Isssue with the compatibiltiy of the product engine library
		/// to the native library runtime.
		/// </summary>
		[Description( "Compatiblity issue.")]
		ERR_COMPATIBLE = 40,

		/// <summary>
		/// Error in the input data : it contains some missing values/NaN's.
		/// Under such circumstances, pretreatment cannot be done
		/// </summary>
		[Description( "Input data has missing values/NaN, pretreatment cannot be done.")]
		ERR_INPUT_MISSING = 49,

		#endregion

		#region OSC Layer

		/// <summary>
		/// Predict failed.
		/// </summary>
		[Description( "Prediction failed.")]
		OLPERR_PREDICT_FAIL = 50,

		/// <summary>
		/// Problem with given data.
		/// </summary>
		[Description( "Some error in data used for prediction (mostly less no of columns).")]
		OLPERR_INPUT_ERR = 51,

		/// <summary>
		/// Error in model file.
		/// </summary>
		[Description( "Required model matrix not found.")]
		OLPERR_MODEL_MATRIX_MISSING = 52,

		/// <summary>
		/// Error in model file (MA_MATRIX_NA).
		/// </summary>
		[Description( "Required matrix is not available for 9.8 imported model.")]
		OLP_MATRIX_NA = 53,

		/// <summary>
		/// Missing result matrix.
		/// </summary>
		[Description( "Required result matrix not found.")]
		OLPERR_MATRIX_MISSING = 54,

		#endregion

		#region Licensing

		/// <summary>
		/// Generated hash code and present hash code in the file is different
		/// </summary>
		[Description( "Hash code doesn't match.")]
		ERR_HASH_CODE = 55,

		/// <summary>
		/// Not a signed file.
		/// </summary>
		[Description( "Not a signed file.")]
		ERR_DIGITAL_SIGN = 56,

		#endregion

		#region Others

		/// <summary>
		/// Not supported.
		/// </summary>
		[Description( "Feature not supported.")]
		OLPERR_NOT_SUPPORTED = 999
		#endregion

	}
}
