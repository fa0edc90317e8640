/*
 * Grants certificate-related privileges and a few general ones to a list of users.
 * ApplyDefaultPriv grants the fixed default set plus any extras, and ApplySpecificPriv grants only
 * the list passed in. Both skip privileges a user already has, create and save a TUserPriv for
 * each missing one, and ignore key violations.
 */
using Garrora;
using Garrora.Data;
using Core.Exceptions;
using System.Collections.Generic;

namespace NorvaRo.Helpers
{
    public class DefaultPrivHelper
    {
        /// <summary>
        /// Shared default set; callers copy it before adding extras, so it stays the same from one
        /// call to the next.
        /// </summary>
        static List<TConst.ePriv> PRIV_DEFAULTS = new List<TConst.ePriv>()
        {
            TConst.ePriv.CanCompleteCertificates,
            TConst.ePriv.CanCreateCertificates,
            TConst.ePriv.CanOutputCertificates,
            TConst.ePriv.CanEditCompleteCertificates,
            TConst.ePriv.CanVoidCertificates,
            TConst.ePriv.CanUnvoidCertificates,
            TConst.ePriv.CanCreateCertificateTemplates,
            TConst.ePriv.CanAssignCertificateNumbers,
            TConst.ePriv.CanDownloadCertificateNumbers,
            TConst.ePriv.CanCreateRemindersCertificate,
            TConst.ePriv.CanEditRemindersCertificate,
            TConst.ePriv.CanDeleteRemindersCertificate,
            TConst.ePriv.CanSyncCertificates,
            TConst.ePriv.CanMergeCertificates,
            TConst.ePriv.CanViewAddresses,
            TConst.ePriv.CanEditAddresses, 
            TConst.ePriv.CanEditStaff, 
            TConst.ePriv.CanAccessNetworkSettings
        };

        //Standard packs and Legacy packs uses this
        public static void ApplyDefaultPriv(List<TUser> users, List<TConst.ePriv> additionalPrivs = null)
        {
            //Apply default priv's
            List<TUser> safeUsers = new List<TUser>(users);
            // Copying the defaults means AddRange grows only this call's list, not the shared
            // static one.
            List<TConst.ePriv> toUsePrivs = new List<TConst.ePriv>(PRIV_DEFAULTS);
            if(additionalPrivs != null)
            {
                toUsePrivs.AddRange(additionalPrivs);
            }

            // Each user is checked against every privilege, so a user lacking all 18 defaults,
            // called with two new extras, gets 20 new privilege records.
            foreach (var user in safeUsers)
            {
                foreach (var t in toUsePrivs)
                {
                    //Dont care if its got it already as we dont want to readd
                    try
                    {
                        // A key violation is swallowed and the loop moves on; any other exception
                        // leaves both loops and stops the remaining users.
                        if (!user.HasPrivilege(t))
                        {
                            // The privilege is stored under its enum name.
                            var newPriv = new TUserPriv(user.ID, t.ToString(), false);
                            newPriv.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();

                            newPriv.Add();
                            newPriv.Update();
                        }
                    }catch (GarroraKeyViolation)
                    {
                        //if its a key violation its fine
                    }
                    
                }
            }
        }

        /// <summary>
        /// Works like ApplyDefaultPriv but without the default set; a null privs list grants
        /// nothing.
        /// </summary>
        public static void ApplySpecificPriv(List<TUser> users, List<TConst.ePriv> privs)
        {
            //Apply default priv's
            List<TUser> safeUsers = new List<TUser>(users);
            List<TConst.ePriv> toUsePrivs = new List<TConst.ePriv>();
            if (privs != null)
            {
                toUsePrivs.AddRange(privs);
            }

            foreach (var user in safeUsers)
            {
                foreach (var t in toUsePrivs)
                {
                    //Dont care if its got it already as we dont want to readd
                    try
                    {
                        if (!user.HasPrivilege(t))
                        {
                            var newPriv = new TUserPriv(user.ID, t.ToString(), false);
                            newPriv.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();

                            newPriv.Add();
                            newPriv.Update();
                        }
                    }
                    catch (GarroraKeyViolation)
                    {
                        //if its a key violation its fine
                    }

                }
            }
        }
    }
}
