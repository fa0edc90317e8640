/*
 * Internal message types, from shutdown and restart commands to notes, test types, send results
 * and object change notifications, each with a fixed number.
 */
using System;
using Garrora;
using Garrora.Data;
using Garrora.Components;

namespace Garrora
{
    public enum eInternalMessageType
    {
        NONE=0,
        Shutdown = 1,
        ShutdownImmediately = 2,
        ShutdownForUpdate = 3,
        Restart = 4,
        InstanceInfo = 5,

        StickyNote = 6,
        Message = 7,
        Exception = 8,
        NonVisual = 9,

        PropertyChangeNotification = 10,

        TestType1 = 11,

        TestType2 = 12,
        TestType3 = 13,
        TestType4 = 14,
        TestType5 = 15,

        /// <summary>
        /// Values 16 to 19 trace a send: three failure attempts, then success.
        /// </summary>
        MessageFailureAttempt1=16,
        MessageFailureAttempt2 = 17,
        MessageFailureAttempt3 = 18,
        MessageSendSuccess=19,

        ObjectChangedNotification=20,
        ObjectCreatedNotification=21,
        ObjectDeletedNotification=22,
        ObjectPriorityChangedNotification=23,
        AccountManagerNotification=24,
        ContractSLATrigger=25,
        TechIncidentChased=26,
        TechIncidentInfoChanged=27,
        ServiceLevelAgreementCreated=28,

		LockReleaseRequest=29,
		MSGraphSignInError=30,
		MSGraphDotNetWarningError = 31,

		/// <summary>
		/// Has no explicit value, so it follows MSGraphDotNetWarningError (31) and takes 32.
		/// </summary>
		Undefined
	}
}
