using NahimicSettingsControlLib;
using System;

namespace NahimicSettingsWPFControls.ProfileControls
{
    /// <summary>
    /// A profile as the pickers list it, under the name they show. Two built for the same profile are
    /// equal, so a newly built one selects the listed item.
    /// </summary>
    public class NSProfile
    {
        public INSProfile INSProfile { get; }

        public Guid ID { get; }

        public string Name { get; set; }

        public bool IsCustom { get; set; }

        public NSProfile(INSProfile profile)
        {
            INSProfile = profile;
            Guid id = Guid.Empty;
            profile.GetId(ref id);
            ID = id;
            string name;
            profile.GetName(out name);
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            NSProfile other = obj as NSProfile;
            return other != null && other.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
