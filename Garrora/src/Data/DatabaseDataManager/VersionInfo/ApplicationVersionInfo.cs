/*
 * Parses dotted version strings into four integer parts and orders them Major, then Minor, then
 * Build, then Revision. The comparison operators and CompareTo both rest on IsGreaterThan, which
 * is checked in both directions. Equals and GetHashCode also include Valid, which the ordering
 * ignores.
 */
using System;

namespace Garrora.Data.DatabaseDataManager.VersionInfo
{
    public class ApplicationVersionInfo : IComparable<ApplicationVersionInfo>
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
        /// <summary>
        /// Set by the string constructor once any part parses as an integer; stays false for null
        /// input or when no part parses.
        /// </summary>
        public bool Valid { get; set; } 

        public ApplicationVersionInfo()
        { }

        /// <summary>
        /// Calls CompareTo on left, so a null left operand throws; the other operators below do the
        /// same.
        /// </summary>
        public static bool operator >(ApplicationVersionInfo left, ApplicationVersionInfo right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator <(ApplicationVersionInfo left, ApplicationVersionInfo right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(ApplicationVersionInfo left, ApplicationVersionInfo right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >=(ApplicationVersionInfo left, ApplicationVersionInfo right)
        {
            return left.CompareTo(right) >= 0;
        }

        public ApplicationVersionInfo(string version)
        {
            if (version != null)
            {
                string[] parts = version.Split('.');
                for (int i = 0; i < parts.Length; i++)
                {
                    int digit = -1;
                    if (Int32.TryParse(parts[i], out digit))
                    {
                        this.setPart(i, digit);
                        this.Valid = true;
                    }
                }
            }
        }

        private void setPart(int index, int digit)
        {
            if (index == 0)
            {
                this.Major = digit;
            }

            if (index == 1)
            {
                this.Minor = digit;
            }

            if (index == 2)
            {
                this.Build = digit;
            }

            if (index == 3)
            {
                this.Revision = digit;
            }
        }

        public bool IsGreaterThan(ApplicationVersionInfo compare)
        {
            if (this.Major > compare.Major)
            {
                return true;
            }
            else if (this.Minor > compare.Minor && this.Major >= compare.Major)
            {
                return true;
            }
            else if (this.Build > compare.Build && this.Minor >= compare.Minor && this.Major >= compare.Major)
            {
                return true;
            }
            else if (this.Revision > compare.Revision && this.Build >= compare.Build && this.Minor >= compare.Minor && this.Major >= compare.Major)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}.{3}", this.Major, this.Minor, this.Build, this.Revision);
        }

        /// <summary>
        /// Returns 0 when neither side is greater, which can happen even when Equals is false
        /// because Valid differs.
        /// </summary>
        public int CompareTo(ApplicationVersionInfo other)
        {
            if (this.IsGreaterThan(other))
            {
                return 1;
            }

            if (other.IsGreaterThan(this))
            {
                return -1;
            }

            return 0;
        }

        public override bool Equals(object obj)
        {
            ApplicationVersionInfo info = obj as ApplicationVersionInfo;

            return info != null &&
                   Major == info.Major &&
                   Minor == info.Minor &&
                   Build == info.Build &&
                   Revision == info.Revision &&
                   Valid == info.Valid;
        }

        /// <summary>
        /// Combines the same five fields that Equals compares, so objects that are Equal get the
        /// same hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1810590236;
            hashCode = hashCode * -1521134295 + Major.GetHashCode();
            hashCode = hashCode * -1521134295 + Minor.GetHashCode();
            hashCode = hashCode * -1521134295 + Build.GetHashCode();
            hashCode = hashCode * -1521134295 + Revision.GetHashCode();
            hashCode = hashCode * -1521134295 + Valid.GetHashCode();
            return hashCode;
        }
    }
}
