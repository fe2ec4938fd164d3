/*
 * Splits the measured spectrum sources into groups whose commands do not contradict each other, so
 * that each group can run together. Build first filters the sources by operation behaviour and by
 * the ignore flags. It then repeatedly opens a new group and greedily moves into it each remaining
 * source that does not contradict the group's current members, until none remain. Once a group is
 * full, each member receives the whole group through PopulateModulCommands, and the group is
 * appended in creation order.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;


using static CALREFEN.Babel.StringExtensions;

namespace CALREFEN.Driver.Spectrometer.Common
{
    /// <summary>
    /// contain list of conflict free action commands
    /// </summary>
    public class ActionGroupList : List<ActionGroup>
    {
        #region protected
        /// <summary>
        /// Working list reused across Build calls and cleared at the start of each one.
        /// </summary>
        protected List<ISpectrumSourceActionCommand> _spectrumSources2Check;
        protected bool _ignoreR, _ignoreT, _ignoreBypass, _isSimulated;

        #endregion

        #region constructors

        /// <summary>
        /// call when initializing
        /// </summary>
        public ActionGroupList(int spectrumSourceNumb, bool ignoreR, bool ignoreT, bool ignoreBypass, bool isSimulated) : base(spectrumSourceNumb)
        {
            _spectrumSources2Check = new List<ISpectrumSourceActionCommand>(spectrumSourceNumb);
            _ignoreR = ignoreR;
            _ignoreT = ignoreT;
            _ignoreBypass = ignoreBypass;
            _isSimulated = isSimulated;
        }

        #endregion

        #region public methods

        /// <summary>
        /// resetAll actionGroupList and pack spectrum sources who are not conflicting
        /// </summary>
        /// <param name="allSpectrumSources"></param>
        public void Build(IComposableCollection<ISpectrumSource> allSpectrumSources, Guid callerId, SpectralOperationBehavior operationBehavior, bool isHardwareTriggered, int allowedStartDiffInMs, int allowedSyncStartDiffInMs, bool synchronize)
        {
            _spectrumSources2Check.Clear();
            foreach (var d in allSpectrumSources.Where(x => !x.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(operationBehavior)))
            {
                if (d.SpectralType == SpectralMeasurementChannelType.Reflection && _ignoreR) continue;
                if (d.SpectralType == SpectralMeasurementChannelType.Transmission && _ignoreT) continue;
                if (d.SpectralType == SpectralMeasurementChannelType.Bypass && _ignoreBypass) continue;

                var iSpectrumSourceActionCommand = d as ISpectrumSourceActionCommand;
                // Every measured source must also be an ISpectrumSourceActionCommand; otherwise
                // Build throws before the existing groups are cleared.
                if (iSpectrumSourceActionCommand == null) throw new DataServiceException("internal error building action groups".Localize());
                _spectrumSources2Check.Add(iSpectrumSourceActionCommand);
            }

            this.Clear();
            // The first candidate of each pass always joins the still-empty group, so each pass
            // removes at least one source and no group is empty.
            while (_spectrumSources2Check.Count > 0)
            {
                var group = new ActionGroup(callerId, isHardwareTriggered, allowedStartDiffInMs, allowedSyncStartDiffInMs,
                    synchronize);
                // Walks backwards so that RemoveAt does not shift indices still to be visited.
                // Example: for A, B, C where A contradicts C, group 1 is {C, B} and group 2 is
                // {A}.
                for (int i = _spectrumSources2Check.Count - 1; i >= 0; i--)
                {
                    //build spectrum source list that can be run in parallel
                    if (IsContradictory(_spectrumSources2Check[i], group))
                        continue;

                    group.Add(_spectrumSources2Check[i]);
                    _spectrumSources2Check.RemoveAt(i);
                }

                foreach (var sourceCommand in group)
                {
                    // Runs only after the group is complete, so each member sees all of its
                    // partners.
                    sourceCommand.PopulateModulCommands(group);
                }

                this.Add(group);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Only the candidate's own IsContradictory is asked against each member, so the result
        /// follows the candidate's rules. An empty group gives false.
        /// </summary>
        public static bool IsContradictory(ISpectrumSourceActionCommand ss2Check, List<ISpectrumSourceActionCommand> group)
        {
            foreach (var groupMember in group)
            {
                if (IsContradictory(ss2Check, groupMember))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsContradictory(ISpectrumSourceActionCommand ss1, ISpectrumSourceActionCommand ss2)
        {
            return ss1.IsContradictory(ss2);
        }

        #endregion
    }
}
