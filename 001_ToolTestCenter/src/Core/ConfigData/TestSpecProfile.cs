/*
 * Holds one test block's profile entry and three status flags whose meaning depends on
 * IsProfiledDevice. Profiled devices keep the calibrated and reference-deleted flags, while other
 * devices keep only IsAlreadyDone. Each setter stores false for a flag that does not apply, and
 * its getter then reports false.
 */
namespace Tool.TestCenter.Core.ConfigData
{
    public class TestSpecProfile
    {
        private bool _isProfileAlreadyCalibrated;
        private bool _isProfileReferenceDeleted;
        private bool _isAlreadyDone;
        public TestSpecProfile(string testBlockIdFull, string name, string description, bool isProfiledDevice)
        {
            TestBlockIdFull = testBlockIdFull;
            Name = name;
            Description = description;
            IsProfiledDevice = isProfiledDevice;
            IsProfileAlreadyCalibrated = false;
            IsProfileReferenceDeleted = false;
            IsAlreadyDone = false;
        }

        public string TestBlockIdFull { get; }
        public string Name { get; }
        public string Description { get; }
        public bool IsProfiledDevice { get; }

        public bool IsProfileAlreadyCalibrated
        {
            get => !IsProfiledDevice ? false : _isProfileAlreadyCalibrated;
            // For example, with IsProfiledDevice false, setting true stores false and the getter
            // reads false.
            set => _isProfileAlreadyCalibrated = IsProfiledDevice ? value : false;
        }

        public bool IsProfileReferenceDeleted
        {
            get => !IsProfiledDevice ? false : _isProfileReferenceDeleted;
            set => _isProfileReferenceDeleted = IsProfiledDevice ? value : false;
        }
        public bool IsAlreadyDone
        {
            // Inverse rule: only non-profiled devices keep this flag.
            get => IsProfiledDevice ? false : _isAlreadyDone;
            set => _isAlreadyDone = !IsProfiledDevice ? value : false;
        }
    }
}
