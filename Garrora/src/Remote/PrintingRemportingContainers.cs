/*
 * Wraps users in GarroraRemoteuserContainer objects. RemoteUserContainer wraps every user returned
 * by TUser.GetRemote2Logins, in the same order. RemoteContainerForUser loads one user by id with
 * active read options and wraps it.
 */
using System;
using System.Collections.Generic;

using Garrora.Data;
using Garrora.Printing;
using Garrora.PostCode;

namespace Garrora.Remote
{
    public class PrintingRemportingContainers
    {
        
        public static List<GarroraRemoteuserContainer> RemoteUserContainer()
        {
            List<TUser> remoteLogins = TUser.GetRemote2Logins();
            List<GarroraRemoteuserContainer> garroraRemoteuserContainers = new List<GarroraRemoteuserContainer>();

            foreach (TUser remoteLogin in remoteLogins)
            {
                garroraRemoteuserContainers.Add(new GarroraRemoteuserContainer(remoteLogin));
            }

            return garroraRemoteuserContainers;
        }

        /// <summary>
        /// Any exception from loading the user or building the container is swallowed and null is
        /// returned, so callers must check for null.
        /// </summary>
        public static GarroraRemoteuserContainer RemoteContainerForUser(int UserID)
        {
            try
            {
                var user = new TUser(UserID, TBase.eReadOptions.Active);
                var customer = new GarroraRemoteuserContainer(user);

                return customer;
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        
    }
}
