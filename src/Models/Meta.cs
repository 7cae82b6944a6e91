/*
 * Orders, compares and hashes version records by the integer Version alone, so records differing
 * only in release name, date or message count as equal.
 */
using IxdaVel.TeltaTor.Base;
using System;
using System.Collections.Generic;

namespace IxdaVel.TeltaTor.Models
{
    public class Meta : ADbBase, IEquatable<Meta>
    {
        public int Version { get; set; }
        public string VersionReleaseName { get; set; }
        public DateTime VersionReleaseDate { get; set; }
        public string VersionUpdateMessage { get; set; }

        public static bool operator >(Meta meta1, Meta meta2)
        {
            return meta1.Version > meta2.Version;
        }

        public static bool operator <(Meta meta1, Meta meta2)
        {
            return meta1.Version < meta2.Version;
        }

        public static bool operator ==(Meta meta1, Meta meta2)
        {
            // The default comparer checks for null itself before calling Equals(Meta), so two
            // nulls are equal and one null is unequal.
            return EqualityComparer<Meta>.Default.Equals(meta1, meta2);
        }

        public static bool operator !=(Meta meta1, Meta meta2)
        {
            return !(meta1 == meta2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Meta);
        }

        public bool Equals(Meta other)
        {
            // This != goes through that comparer's null check, not back into this method.
            return other != null &&
                   Version == other.Version;
        }

        public override int GetHashCode()
        {
            // Hashes Version alone to match Equals.
            return -1677367089 + Version.GetHashCode();
        }
    }
}
