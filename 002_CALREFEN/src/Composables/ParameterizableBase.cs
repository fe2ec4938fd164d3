using System;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Parameterizable composable base class
    /// </summary>
    public abstract class ParameterizableBase : InitializableComposableBase, IParameterizable
    {
        /// <summary>
        /// Constructor for parameterizable base class.
        /// </summary>
        protected ParameterizableBase()
        {
            MeasurementParameter = new PropertyCollection();
            CalibrationParameter = new PropertyCollection();
        }

        #region implementation of IParameterizable

        //calls the ApplyParameter() of subcomponent if it is an IParameterizable
        /// <summary>
        /// Passes the parameters to the device
        /// </summary>
        public virtual void ApplyParameter()
        {
            // A disabled component skips both its own hooks and its whole subtree, so children of
            // a disabled parent never receive ApplyParameter from here.
            if (!IsEnabled)
                return;

            // Order matters: the parent's pre-hook runs before any child, and the post-hook runs
            // only after every parameterizable child has applied its parameters.
            ApplyParameterPreSubcomponentsInternal();
            foreach (IComposable child in GetChildComponents())
            {
                // Children that are not IParameterizable are skipped silently.
                if (child is IParameterizable param)
                    param.ApplyParameter();
            }
            ApplyParameterPastSubcomponentsInternal();
        }


        /// <summary>
        /// Passes the parameters to the device
        /// </summary>
        protected virtual void ApplyParameterPreSubcomponentsInternal()
        {
        }

        /// <summary>
        /// Passes the parameters to the device
        /// </summary>
        protected virtual void ApplyParameterPastSubcomponentsInternal()
        { 
        }

        /// <summary>
        /// Gets parameters that set the image aquisition of the device
        /// </summary>
        public PropertyCollection MeasurementParameter { get; protected set; }

        /// <summary>
        /// Gets device parameters that may be read by the user
        /// <list type="bullet">
        /// <item>ApplyParameter() is required to get the calibration parameter set valid</item>
        /// <item>To write the calibration parameter set you have to call ApplyParameter() afterwards to
        /// get the new calibration parameters valid</item>
        /// </list>
        /// </summary>
        public PropertyCollection CalibrationParameter { get; protected set; }


        /// <summary>
        /// Returns parameters of the device
        /// </summary>
        /// <param name="parameterFilter">Specifies which parameters to return</param>
        /// <param name="parameterAccessTypeFilter">Specifies which type do parameters to return</param>
        /// <returns>PropertyCollection with the parameters</returns>
        public virtual PropertyCollection GetParameter(ParameterFilter parameterFilter,
                                                       ParameterAccessTypeFilter parameterAccessTypeFilter)
        {
            // Both filters are bit flags; passing Readable and Writeable together returns both
            // sets, and passing neither returns nothing.
            bool getReadableParams = ((int)parameterAccessTypeFilter & (int)ParameterAccessTypeFilter.Readable) != 0;
            bool getWritableParams = ((int)parameterAccessTypeFilter & (int)ParameterAccessTypeFilter.Writeable) != 0;

            PropertyCollection retCollection = new PropertyCollection();

            // Sources are appended in the order measurement, configuration, calibration, so a name
            // present in more than one set appears once per selected set.
            if (((int)parameterFilter & (int)ParameterFilter.Measurement) != 0)
                GetSpecialParameter(retCollection, MeasurementParameter, getReadableParams, getWritableParams);

            if (((int)parameterFilter & (int)ParameterFilter.Configuration) != 0)
                GetSpecialParameter(retCollection, ConfigurationProperties, getReadableParams, getWritableParams);

            if (((int)parameterFilter & (int)ParameterFilter.Calibration) != 0)
                GetSpecialParameter(retCollection, CalibrationParameter, getReadableParams, getWritableParams);

            // An empty result is returned as null rather than as an empty collection, so callers
            // must null-check.
            if (retCollection.Count <= 0)
                return null;

            return retCollection;
        }

        /// <summary>
        /// Gets certain parameter
        /// </summary>
        /// <param name="destCollection">Destination collection for the parameters</param>
        /// <param name="srcCollection">Source collection of the parameters</param>
        /// <param name="bGetReadonly">True to return read-only values, False to ignore them</param>
        /// <param name="bGetWritable">True to return writable values, False to ignore them</param>
        protected static void GetSpecialParameter(PropertyCollection destCollection, PropertyCollection srcCollection, bool bGetReadonly, bool bGetWritable)
        {
            // A null source contributes nothing instead of failing, which lets
            // ConfigurationProperties be unset.
            if (srcCollection == null)
                return;

            foreach (Property param in srcCollection)
            {
                // Each property is cloned, so editing the returned collection does not change the
                // component's live parameters.
                if (param.IsReadOnly && bGetReadonly)
                    destCollection.Add(param.Clone());

                if (!param.IsReadOnly && bGetWritable)
                    destCollection.Add(param.Clone());
            }
        }


        //This method does not call ApplyParameter(), so all Parameters are written to the device before they take
        //effect
        /// <summary>
        /// Passes the parameters to the device. This method just passes the parameters, but they
        /// do not take effect until IParameterizable.ApplyParameter() is called.
        /// </summary>
        /// <param name="parameter">Collection of the parameter to be passed</param>
        public virtual void SetParameter(PropertyCollection parameter)
        {
            // One flag per parameter set, so each Apply hook runs at most once per call no matter
            // how many of its values changed.
            bool bParamChanged1 = false;
            bool bParamChanged2 = false;
            bool bParamChanged3 = false;

            foreach (Property param in parameter)
            {
                // Read-only entries in the input are ignored, as are targets that are read-only in
                // the component.
                if (!param.IsReadOnly)
                {
                    // Lookup order is measurement, then calibration, then configuration; a name
                    // present in several sets is written only to the first one found.
                    if (MeasurementParameter.Contains(param.Name))
                    {
                        if (!MeasurementParameter[param.Name].IsReadOnly)
                        {
                            // When the caller passes the component's own collection back in,
                            // values are not copied onto themselves, but the set is still marked
                            // changed so its Apply hook runs.
                            if(parameter != MeasurementParameter)
                                MeasurementParameter[param.Name].Value = param.Clone().Value;
                            bParamChanged1 = true;
                        }
                    }
                    else
                        if (CalibrationParameter.Contains(param.Name))
                    {
                        if (!CalibrationParameter[param.Name].IsReadOnly)
                        {
                            if (parameter != CalibrationParameter)
                                CalibrationParameter[param.Name].Value = param.Clone().Value;
                            bParamChanged2 = true;
                        }
                    }
                    else if (ConfigurationProperties.Contains(param.Name))
                        {
                        if (!ConfigurationProperties[param.Name].IsReadOnly)
                        {
                            if (parameter != ConfigurationProperties)
                                ConfigurationProperties[param.Name].Value = param.Clone().Value;
                            bParamChanged3 = true;
                        }
                    }
                }
            }

            // Hooks run after all values are copied, in the order measurement, calibration,
            // configuration. With the default calibration hook, writing any writable calibration
            // value throws here, after the earlier values have already been stored.
            if (bParamChanged1)
                ApplyMeasurementParameters();

            if (bParamChanged2)
                ApplyCalibrationParameters();

            if (bParamChanged3)
                ApplyConfigurationParameters();
        }

        /// <summary>
        /// Passes the measurement parameters to the device
        /// </summary>
        protected virtual void ApplyMeasurementParameters()
        {
            // empty function to be overridden by devices
        }

        /// <summary>
        /// Passes the calibration parameters
        /// </summary>
        protected virtual void ApplyCalibrationParameters()
        {
            // Components that expose writable calibration parameters must override this; otherwise
            // SetParameter throws for any calibration change.
            throw new NotSupportedException("Writing of calibration parameters not supported");
        }

        /// <summary>
        /// Passes the configuration parameters to the device
        /// </summary>
        protected virtual void ApplyConfigurationParameters()
        {
            // empty function to be overridden by devices
        }
        
        #endregion
    }
}
