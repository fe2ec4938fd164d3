using System;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Extensions;

namespace CALREFEN.Math.Calculation.Prediction.UnscramblerX.Engine
{
    /// <summary>
    /// Error codes produced by the Unscramble X Engine. These are communicated to the user
    /// via the UnscramblerXEngine methods. In addition, these error codes may be retrieved as
    /// an enumeration from UnscramblerGetErrorCode.
    /// </summary>
    enum UnscramblerXEngineErrorCode : int
    {
        /// <summary>
        /// With no access modifier this enum is internal to its assembly. Negative codes are
        /// license conditions, 0 is success, and positive codes are runtime errors. Classify a
        /// failure by sign or range, not only by comparison with OK.
        /// </summary>
        [Description("System date change detected.")]
        ERR_LIC_DATE = -4,      /* System date change detected  */
        [Description("License file missing or write error.")]
        ERR_LIC_MISSING = -3,	/**< License file missing or write error       */
        [Description("Invalid license file (key).")]
        ERR_LIC_INVALID = -2,	/**< Invalid license file (key)	      */
        /// <summary>
        /// -4 to -1 all concern licensing. None of them is a parameter or data fault.
        /// </summary>
        [Description("License expired.")]
        ERR_LIC_EXPIRED = -1,	/**< License expired			  */
        [Description("No Error.")]
        OK = 0,		/**< No error reported		  */
        /// <summary>
        /// 1 to 3 cover internal state and resources. Of these, only ERR_OUTOFHANDLES is described
        /// as possibly clearing on a later retry.
        /// </summary>
        [Description("Internal Error.")]
        ERR_INTERNAL = 1,		/**< Internal error.  This error indicates an
                                   * unexpected internal state within Unscrambler X.
                                   */
        [Description("Cannot create object handle.")]
        ERR_OUTOFHANDLES = 2,	/**< Cannot create object handle.
                                  *  This error occurs when the Unscrambler X Engine
                                  *  is simultaneously managing so many objects that
                                  *  no further handles can be allocated.
                                  *  Retrying the operation, possibly after a
                                  *  delay may resolve the problem.
                                  */
        [Description("Not enough memory available.")]
        ERR_OUTOFMEMORY = 3,	/**< Out of memory */

        /// <summary>
        /// 10 to 18 concern call arguments, result level and pretreatment settings.
        /// </summary>
        [Description("Bad or unknown handle specified.")]
        ERR_BADHANDLE = 10,		/**< Bad or unknown handle specified.
                                 *
                                 * The error code indicates that a handle was
                                 * supplied of an improper type or which has
                                 * already been freed (Use after free was
                                 * committed).
                                 */
        [Description("A required pointer parameter was null.")]
        ERR_NULL_POINTER = 11,	/**< A required pointer parameter was null */
        [Description("Parameter value not valid.")]
        ERR_INVALID_VALUE = 12,	/**< Parameter value not valid */
        [Description("Result level value too high or low.")]
        ERR_RESLEVEL_RANGE = 13,/**< Results level value too high or low */
        [Description("Pretreatment parameter missing or wrong.")]
        ERR_PRETREAT_PARAM = 14,/**< Pretreatment parameter missing or wrong */
        [Description("Error in sub-model file such as MSC/EMSC/OSC.")]
        ERR_SUBMODEL_ERROR = 15,/**< Error in sub-model file
                                 *   (such as MSC / EMSC / OSC)*/
        [Description("Unsupported pretreatment selected in the model file.")]
        ERR_NO_PRETREAT = 16,	/**< Unsupported pretreatment selected in
                                 *   the model file */
        [Description("Insufficient data for pretreatment.")]
        ERR_PRETREAT_DATAERR = 17,	/**< Insufficient data for pretreatment */
        /// <summary>
        /// Listed among the errors, but this code reports a finding, that no outliers were found,
        /// rather than a broken call.
        /// </summary>
        [Description("No outliers found.")]
        ERR_NO_OUTLIER = 18,	/**< No outliers found */

        /// <summary>
        /// 30 to 41 concern files, temporary storage, project access and model selection.
        /// </summary>
        [Description("Bad file type specified.")]
        ERR_FILE_TYPE = 30,		/**< Bad file type specified.
                                  *  The filetype specified on the call
                                  *    is incompatible with the operation */
        [Description("Error during file I/O.")]
        ERR_FILE = 31,		/**< Error during file I/O.  This error code
                                 * indicates that Unscrambler X had problems
                                 * reading or writing a file.
                                 */
        [Description("Unable to create or access temporary location.")]
        ERR_TEMP_ERROR = 32,	/**< Unable to create or access temporary
                                 * location */
        [Description("Required variable name not found.")]
        ERR_VARNAME = 33,		/**< Required variable name not found */
        [Description("Invalid model file.")]
        ERR_INVALID_MODEL = 34,	/**< Invalid model file */
        [Description("No model has been selected.")]
        ERR_NO_MODEL = 35,		/**< Unscrambler Engine has not been
                                 *   initialised with a model */
        [Description("Project file failed to open due to wrong password.")]
        ERR_PASSWORD =  36, /**< Project file failed to open
                                 * due to incorrect password */
        [Description("Project file failed to open.")]
        ERR_LOAD_FAIL = 37, /**< Project file failed to open */
        /// <summary>
        /// The name was shortened to fit the caller's buffer, so the returned text is incomplete.
        /// </summary>
        [Description("Variable name truncated due to insufficient buffer length.")]
        ERR_TRUNCATED = 38, /**< Variable name truncated due to insufficient buffer length. */
        [Description("Initialization of models failed.")]
        ERR_NO_INITMODEL = 39, /**< Initialization of models failed. */
        [Description("The models are not compatible.")]
        ERR_COMPATIBLE = 40,   /**< The models are not compatible */
        [Description("Model not found in project.")]
        ERR_MISSING_MODEL = 41,   /**< Model not found in project. Check spelling of model name. */

        /// <summary>
        /// 49 to 56 concern prediction input, model and result matrices, and project signatures.
        /// Missing values in the input are accepted by only some pretreatments.
        /// </summary>
        [Description("Input data contains missing value. Some of the pretreatments do not support missing values in data.")]
        ERR_INPUT_MISSING =  49, /**< Input data contains missing value. Some of the pretreatments do not support missing values in data. */

        [Description("Prediction failed.")]
        ERR_PREDICT_FAIL = 50,	/**< Prediction failed */
        /// <summary>
        /// Raised when input columns don't match the model. For example, a model built on 256
        /// variables rejects sample rows of 255 values.
        /// </summary>
        [Description("Some error in data used for prediction, e.g. column dimension mismatch.")]
        ERR_INPUT_ERR = 51, 	/**< Some error in the dataset used for prediction, e.g. the column dimensions does not match with the model.*/

        /// <summary>
        /// 52 refers to a matrix inside the model, 53 to a matrix that cannot be provided, and 54
        /// to a matrix among the results.
        /// </summary>
        [Description("Required model matrix not found.")]
        ERR_MODEL_MATRIX_MISSING = 52,	/**< Required model matrix not found */
        [Description("Required matrix is not available.")]
        ERR_MATRIX_NA =	53, /**< Required matrix is not available*/
        [Description("Required result matrix not found.")]
        ERR_MATRIX_MISSING = 54,	/**< Required result matrix not found */
        /// <summary>
        /// 55 means a signature is present but does not verify. 56 means there is no signature at
        /// all.
        /// </summary>
        [Description("Invalid digital signature found in the project file.")]
        ERR_HASH_CODE = 55,       /**< Invalid digital signature found in the project file */
        [Description("The project file is not signed.")]
        ERR_DIGITAL_SIGN = 56,  /**< The project file is not signed. */

        /// <summary>
        /// 999 stands apart from every grouped range above.
        /// </summary>
        [Description("Feature not supported.")]
        ERR_NOT_SUPPORTED = 999	/**< Feature not supported.
                                  * The facility to perform the operation
                                  * is not provided by this Unscrambler 10 (Engine) ETD. */
    }
}
