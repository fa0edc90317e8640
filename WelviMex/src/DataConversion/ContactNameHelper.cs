using System.Linq;

namespace WelviMex.DataConversion
{
    /// <summary>
    /// Splits a free-text contact name on whitespace into its parts.
    /// </summary>
    public class ContactNameHelper
    {
        /// <summary>
        /// Matching is case-sensitive and exact, so "MR" or "Ms" is not treated as a salutation.
        /// </summary>
        public static string[] AvalibleSalutations = { "Mr", "Mr.", "Mrs", "Mrs.", "Dr", "Dr.", "Miss", "Miss." };

        public static string GetNamePart(eContactField field, string name)
        {
            // Split() with no arguments splits on any whitespace and keeps empty parts, so double
            // spaces produce extra parts.
            string[] parts = name.Split();

            switch (field)
            {
                case eContactField.Salutation:
                    string salutation = string.Empty;

                    if (parts.Length >= 1 && AvalibleSalutations.Contains(parts[0]))
                    {
                        salutation = parts[0];
                    }

                    return salutation;

                case eContactField.FirstName:
                    string firstName = string.Empty;

                    if (parts.Length >= 1)
                    {
                        if (AvalibleSalutations.Contains(parts[0]))
                        {
                            // A bare salutation such as "Mr" has only one part, so the first name
                            // is empty.
                            firstName = parts.Length > 1 ? parts[1] : string.Empty;
                        }
                        else
                        {
                            firstName = parts[0];
                        }
                    }

                    return firstName;


                case eContactField.MiddleName:
                    string middleName = string.Empty;

                    // This applies only when there are exactly four parts; for example, "Mr John
                    // Paul Smith" gives "Paul".
                    if (parts.Length == 4)
                    {
                        middleName = parts[2];
                    }

                    return middleName;

                case eContactField.Surname:
                    string lastName = string.Empty;

                    // A surname is the last part after any salutation, such as "Mr John Smith" or
                    // "John Smith" giving "Smith"; "Mr John" gives an empty string.
                    if (parts.Length >= 2)
                    {
                        if (AvalibleSalutations.Contains(parts[0]))
                        {
                            if (parts.Length >= 3)
                            {
                                lastName = parts[parts.Length - 1];
                            }
                            else
                            {
                                lastName = string.Empty;
                            }
                        }
                        else
                        {
                            lastName = parts[parts.Length - 1];
                        }
                    }

                    return lastName;

                default:
                    return string.Empty;
            }
        }
    }
}
