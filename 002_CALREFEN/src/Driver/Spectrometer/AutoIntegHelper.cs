using CALREFEN.Common.Logging;
using System;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// This class calculates the optimum integration time for getting the best signal to noise ratio.
    /// </summary>
    public class AutoIntegHelper
    {
        /// <summary>
        /// Integration time [ms] for auto integration
        /// This member is for the purpose of analysis and testing only
        /// </summary>
        public double IntegrationTimeMsForAutoInteg;

        private bool _bInit;
        private bool _linearInterpolationDone;
        private double _fVielfaches;
        private double _fEnergyMin;
        private double _fEnergyMax;
        private double _fMinAutoIntegTime;
        private double _fMaxAutoIntegTime;
        private double _fUpperLimit;
        private double _fLowerLimit;
        private double _fMinUpperInteg;
        private double _fMinUpperEnergy;
        private double _fMaxLowerInteg;
        private double _fMaxLowerEnergy;

        private const double Tolerance = 0.001;

        /// <summary>
        /// Returns false on invalid ranges. -1 for the percent arguments selects 0.85 for the
        /// optimum and 0.1 for the tolerance. Integration times are snapped to multiples of
        /// fVielfaches, with the minimum rounded up and the maximum rounded down.
        /// </summary>
        public bool Init(ref double fStartIntegTime, double fIntegMin, double fIntegMax, double fIntensityMin, double fIntensityMax, double fVielfaches, double fOptimalePercent, double fTolerancePercent, double maxAllowedInteg)
        {
            _bInit = false;
            _linearInterpolationDone = false;

            if (fIntegMin >= fIntegMax)
                return false;
            if (fIntegMin < 0.1)
                return false;
            if (fVielfaches < Tolerance)
                return false;
            // A positive allowed maximum only tightens the upper bound, never widens it.
            if (maxAllowedInteg > 0.1 && maxAllowedInteg < fIntegMax)
            {
                fIntegMax = maxAllowedInteg;
            }
            if (fOptimalePercent != -1.0)
            {
                if (fOptimalePercent < 0.0 || fOptimalePercent > 1.0)
                    return false;
            }
            if (fTolerancePercent != -1)
            {
                if (fTolerancePercent < 0.0 || fTolerancePercent > 1.0)
                    return false;
            }
            _fVielfaches = fVielfaches;

            _fEnergyMax = fIntensityMax;
            _fEnergyMin = fIntensityMin;

            // Tolerance prevents floating error from bumping an exact multiple up a step, e.g. min
            // 10.0005 with step 5 gives 10, not 15.
            _fMinAutoIntegTime = System.Math.Ceiling((fIntegMin - Tolerance) / _fVielfaches) * _fVielfaches;
            _fMaxAutoIntegTime = System.Math.Floor((fIntegMax + Tolerance) / _fVielfaches) * _fVielfaches;

            if (fOptimalePercent == -1.0)
            {
                fOptimalePercent = 0.85f;
            }
            if (fTolerancePercent == -1.0)
            {
                fTolerancePercent = 0.1f;
            }

            // Target band, e.g. intensity 0..60000 with 0.85 and 0.1 gives an optimum of 51000 and
            // limits 45000..57000.
            var fOptimal = (fIntensityMax - fIntensityMin) * fOptimalePercent + fIntensityMin;
            var fTolerance = (fIntensityMax - fIntensityMin) * fTolerancePercent;

            _fUpperLimit = fOptimal + fTolerance;
            _fLowerLimit = fOptimal - fTolerance;

            _bInit = true;

            return ReInit(ref fStartIntegTime);
        }

        public bool ReInit(ref double fInteg)
        {
            if (!_bInit)
                return false;

            _linearInterpolationDone = false;

            // Brackets start one step outside the allowed range with the extreme energies, meaning
            // no bound has been measured yet.
            _fMinUpperInteg = _fMaxAutoIntegTime + _fVielfaches;
            _fMinUpperEnergy = _fEnergyMax;

            _fMaxLowerInteg = _fMinAutoIntegTime - _fVielfaches;
            _fMaxLowerEnergy = _fEnergyMin;

            // The start time is rounded up to a step and clamped, e.g. 12 with step 5 becomes 15.
            fInteg = System.Math.Ceiling((fInteg - Tolerance) / _fVielfaches) * _fVielfaches;
            fInteg = System.Math.Min(_fMaxAutoIntegTime, System.Math.Max(fInteg, _fMinAutoIntegTime));

            return true;
        }

        /// <summary>
        /// Results: 1 means in band, 0 means try the new fInteg, -1 means not initialised, -2 or -3
        /// means the minimum or maximum was hit, -4 means the energy fluctuated, -6 means the time
        /// was set to the bracket edge.
        /// </summary>
        public int CheckValues(double fEnergy, ref double fInteg)
        {
            if (!_bInit)
                return -1;

            //for analysis and testing only
            //compare actual integration time and the integration time to be set for auto-integration
            //if they are different, set integration time for auto-integraion (from the auto-integration's view) first                
            if (IntegrationTimeMsForAutoInteg > Tolerance)
            {
                if (System.Math.Abs(fInteg - IntegrationTimeMsForAutoInteg) > Tolerance)
                {
                    fInteg = IntegrationTimeMsForAutoInteg;
                    return 0;
                }
                return 1;
            }

            int result;
            // The fluctuation margin is 1% of the maximum energy.
            var energyLimitTolerance = _fEnergyMax / 100;
            // if the value is in the limited range, we are done
            if ((_fLowerLimit <= fEnergy) && (fEnergy <= _fUpperLimit))
            {
                // the integration time is just fine, use the same time as before
                // no need for a smooth change
                result = 1;
            }
            // otherwise, if the energy fluctuates beyond the values already measured, we stop
            else if ((fEnergy < (_fMaxLowerEnergy - energyLimitTolerance) && _fMaxLowerEnergy != _fEnergyMin) ||
                    (_fMinUpperEnergy != _fEnergyMax && fEnergy > (_fMinUpperEnergy + energyLimitTolerance)))
            {
                Logger.Warning("Fluctuation of energy values too high. Detection of optimum value will be aborted.");
                // we cancel the mission with no approach to an optimum
                result = -4;
            }
            else if (fEnergy > _fUpperLimit)
            {
                //the energy is too high, the integration time has to decrease
                if (fInteg <= _fMinAutoIntegTime)
                {
                    // the integration time is at minimum, we cannot have better results
                    result = -2;
                }
                else if (((fInteg > _fMaxLowerInteg + Tolerance)
                          && ((fInteg - _fVielfaches) < (_fMaxLowerInteg + Tolerance)))
                         || ((_fMinUpperInteg - _fMaxLowerInteg) < ((2 * _fVielfaches) - Tolerance)))
                {
                    fInteg = _fMaxLowerInteg;
                    _fMinUpperInteg = _fMaxLowerInteg;
                    result = -6;
                }
                else
                {
                    // we decrement the time and have a look
                    result = GetNextInteg(true, ref fInteg, fEnergy);
                }
                _fMinUpperEnergy = fEnergy;
            }
            else
            {
                //the energy is too low, the integration time has to increase
                if (fInteg >= _fMaxAutoIntegTime)
                {
                    // the integration time is at maximum, we cannot have better results
                    result = -3;
                }
                else if (((_fMinUpperInteg - _fMaxLowerInteg) < (2 * _fVielfaches - Tolerance)))
                {
                    // there is now space between these two values, so we have to stop
                    result = -3;
                }
                else if ((fInteg + _fVielfaches) > (_fMinUpperInteg + Tolerance))
                {
                    // there is no possibility to change fInteg
                    result = -3;
                }
                else
                {
                    // we increment the time and have a look
                    result = GetNextInteg(false, ref fInteg, fEnergy);
                }
                _fMaxLowerEnergy = fEnergy;
            }
            return result;
        }

        /// <summary>
        /// Variant that lands on the upper bracket time when the search closes in, not the lower
        /// one.
        /// </summary>
        public int CheckValuesMin(double fEnergy, ref double fInteg)
        {
            if (!_bInit)
                return -1;

            int result;
            var energyLimitTolerance = _fEnergyMax / 100;
            // if the value is in the limited range, we are done
            if ((_fLowerLimit <= fEnergy) && (fEnergy <= _fUpperLimit))
            {
                // the integration time is just fine, use the same time as before
                // no need for a smooth change
                result = 1;
            }
            // otherwise, if the energy fluctuates beyond the values already measured, we stop
            else if ((fEnergy < (_fMaxLowerEnergy - energyLimitTolerance) && _fMaxLowerEnergy != _fEnergyMin) ||
                    (_fMinUpperEnergy != _fEnergyMax && fEnergy > (_fMinUpperEnergy + energyLimitTolerance)))
            {
                Logger.Warning("Fluctuation of energy values too high. Detection of optimum value will be aborted.");
                // we cancel the mission with no approach to an optimum
                result = -4;
            }
            else if (fEnergy > _fUpperLimit)
            {
                //the energy is too high, the integration time has to decrease
                if (fInteg <= _fMinAutoIntegTime)
                {
                    // the integration time is at minimum, we cannot have better results
                    result = -2;
                }
                else if (((fInteg > _fMaxLowerInteg + Tolerance)
                          && ((fInteg - _fVielfaches) <= (_fMaxLowerInteg + Tolerance)))
                         || ((_fMinUpperInteg - _fMaxLowerInteg) < ((2 * _fVielfaches) - Tolerance)))
                {
                    _fMinUpperInteg = fInteg;
                    result = -6;
                }
                else
                {
                    // we decrement the time and have a look
                    result = GetNextInteg(true, ref fInteg, fEnergy);
                }
                _fMinUpperEnergy = fEnergy;
            }
            else
            {
                //the energy is too low, the integration time has to increase
                if (fInteg >= this._fMaxAutoIntegTime)
                {
                    // the integration time is at maximum, we cannot have better results
                    result = -3;
                }
                else if (((fInteg < (_fMinUpperInteg - Tolerance))
                          && ((fInteg + _fVielfaches) >= (_fMinUpperInteg - Tolerance)))
                         || ((_fMinUpperInteg - _fMaxLowerInteg) < (2 * _fVielfaches - Tolerance)))
                {
                    fInteg = _fMinUpperInteg;
                    _fMaxLowerInteg = _fMinUpperInteg;
                    result = -6;
                }
                else
                {
                    // we increment the time and have a look
                    result = GetNextInteg(false, ref fInteg, fEnergy);
                }
                _fMaxLowerEnergy = fEnergy;
            }
            return result;
        }

        private int GetNextInteg(bool bLower, ref double fInteg, double fEnergy)
        {
            double fNext;
            var fTargetEnergy = (_fUpperLimit + _fLowerLimit) / 2;

            // A saturated or near-dark reading gives no usable slope, so the bracket is bisected
            // instead.
            if (fEnergy > _fEnergyMax - Tolerance)
            {
                fNext = (_fMaxLowerInteg + fInteg) / 2;
            }
            else if (fEnergy < _fEnergyMin + 100)
            {
                fNext = (_fMinUpperInteg + fInteg) / 2;
            }
            else if (!_linearInterpolationDone)
            {
                // The first step assumes energy is proportional to time, e.g. 10 ms at 20000
                // toward a 51000 target gives 25.5 ms.
                fNext = fInteg * fTargetEnergy / fEnergy;
                _linearInterpolationDone = true;
            }
            else if ((!bLower && _fEnergyMax != _fMinUpperEnergy) ||
                     (bLower && (0.0 == _fMaxLowerEnergy)))
            {
                // Interpolates against the bracket energy; bisection is used when the energies
                // differ by under 1 to avoid dividing by almost zero.
                if (System.Math.Abs(_fMinUpperEnergy - fEnergy) < 1)
                {
                    fNext = (_fMinUpperInteg + fInteg) / 2;
                }
                else
                {
                    fNext = ((_fMinUpperInteg - fInteg) * (fTargetEnergy - fEnergy) / (_fMinUpperEnergy - fEnergy)) + fInteg;
                }
            }
            else
            {
                if (System.Math.Abs(_fMaxLowerEnergy - fEnergy) < 1)
                {
                    fNext = (_fMaxLowerInteg + fInteg) / 2;
                }
                else
                {
                    fNext = ((_fMaxLowerInteg - fInteg) * (fTargetEnergy - fEnergy) / (_fMaxLowerEnergy - fEnergy)) + fInteg;
                }
            }
            // The current time becomes the new bracket edge, then the next time is snapped and
            // kept at least one step inside both edges.
            fNext = System.Math.Round(fNext / _fVielfaches) * _fVielfaches;
            if (bLower)
                _fMinUpperInteg = fInteg;
            else
                _fMaxLowerInteg = fInteg;
            fNext = System.Math.Max(_fMaxLowerInteg + _fVielfaches, System.Math.Min(_fMinUpperInteg - _fVielfaches, fNext));
            fInteg = fNext;
            return 0;
        }
    }
}
