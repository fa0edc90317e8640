/*
 * Builds and rewrites classification name strings, and clears one classification link on an object
 * that carries classifications. ClearClassificationLink calls CountLinksForThisLink on the same
 * list, so links already flagged InMemoryDeleted no longer count toward its shared-parent check.
 */
using Garrora.Data;
using Garrora.Skynet;
using Garrora.Interfaces;
using System;
using System.Collections.Generic;

namespace Garrora
{
	public class ClassificationUtils
	{
		/// <summary>
		/// Prefixes the ID with "C__", so 42 becomes "C__42".
		/// </summary>
		public static string EncodeClassification( int classificationID )
		{
			return @"C__" + classificationID.ToString();
		}

		/// <summary>
		/// Replaces every underscore with a space, so "Fire_Alarm" gives "Fire Alarm" and an
		/// encoded name such as "C__42" gives "C  42".
		/// </summary>
		public static string DecodeClassification( string classificationName )
		{
			return classificationName.Replace( @"_", @" " );
		}

        /// <summary>
        /// Appends each part followed by the two characters backslash and dot, including after the
        /// last part, so ("A", "B") gives "A\.B\." and no parts give an empty string.
        /// </summary>
        public static string CompileClassificationName(params string[] objectNamesToCompile)
        {
            string returnVal = "";
            foreach (string item in objectNamesToCompile)
            {
                returnVal = returnVal + item + @"\.";
            }

            return returnVal;
        }

        /// <summary>
        /// Picks one outcome and returns. Template jobs and quotes, links whose parent is missing
        /// from the table's default list, and links that share their parent with another live link
        /// are flagged deleted. Free and FreeMulti links keep the link but lose UserValue. Any
        /// other link is pointed back at its parent's ID.
        /// </summary>
        public static void ClearClassificationLink(IHasClassifications lockObject, TClassificationLink cl, List<TClassificationLink> classificationLinks, eClassificationTableName foreignTable)
        {
            TClassification parentClassification = TClassification.GetDefaultList(foreignTable).Find(o => o.ID == cl.ParentClassification.ID);

            if (lockObject is TJob && ((TJob)lockObject).IsTemplate)
            {
                cl.InMemoryDeleted = true;
                return;

            }
            else if (lockObject is TQuote && ((TQuote)lockObject).IsTemplate)
            {
                cl.InMemoryDeleted = true;
                return;
            }

            if (parentClassification != null)
            {
                // The count includes cl itself when it is in the list and live, so a count above
                // one means another live link shares the parent.
                if (CountLinksForThisLink(cl, classificationLinks) > 1)
                {
                    cl.InMemoryDeleted = true;
                    return;
                }

                if (cl.ParentClassification.ClassificationType == eClassificationType.Free || cl.ParentClassification.ClassificationType == eClassificationType.FreeMulti)
                {
                    cl.UserValue = null;
                    return;
                }

                cl.ClassificationID = cl.ParentClassification.ID;
                return;
            }
            else
            {
                cl.InMemoryDeleted = true;
                return;
            }
        }

        /// <summary>
        /// Counts links that are not flagged deleted and have the same parent ID as cl. With
        /// parents 5, 5 (deleted), 5 and 7 and cl's parent 5, the result is 2.
        /// </summary>
        public static int CountLinksForThisLink(TClassificationLink cl, List<TClassificationLink> classificationLinks)
        {
            int returnVal = 0;

            List<TClassificationLink> nonDeletedClassLinks = classificationLinks.FindAll(o => o.InMemoryDeleted == false);

            foreach (TClassificationLink classLink in nonDeletedClassLinks)
            {
                if (classLink.ParentClassification.ID == cl.ParentClassification.ID)
                    returnVal++;
            }
            return returnVal;
        }
    }
}
