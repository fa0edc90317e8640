/*
 * Names the failure kinds a Skynet call can report; as no member sets a value, each takes an
 * implicit number counting from 0 in the order listed.
 */
namespace Core
{
    /// <summary>
    /// Why a Skynet (Garrora Cloud) call failed; carried by SkynetException.ExceptionType.
    /// </summary>
    public enum eSkynetError
    {
        /// <summary>
        /// The members run in alphabetical order, ignoring case, from ACCESS_DENIED (0). Putting a
        /// new member at its alphabetical place raises the number of every member after it by one.
        /// For example, a member inserted before ACCESS_DENIED moves ACCESS_DENIED from 0 to 1.
        /// </summary>
        ACCESS_DENIED,
        AccessNotLocal,
        ArithmeticOverflow,
        BadRegistrationToken,
        CannotAccessSkynet,
        CheckingForRequiredContent,
        CommunicationError,
        ConnectionFailed,
        CorruptedSkynetFile,
        CouldNotConnect,
        CouldNotValidateCredentials,
        CurrencyNotSpecified,
        DATABASE_NOT_FOUND,
        DatabaseRestored,
        Deserialization,
        Exception_AuthenticationFailed,
        FEATURE_NOT_INCLUDED_IN_PLAN,
        General,
        Generic,
        InternetAccessDenied,
        InvalidMessageType,
        Licensing,
        NoCover,
        NoStream,
        NotRegistered,
        NotUKDateFormat,
        OnlyRegisteredCustomersCanTalkToSkyne,
        ParametersNotSpecifiedCorrectly,
        PreCall,
        PreviousSessionNotEnded,
        ProductCodeInvalid,
        ProductExpired,
        RejectionReceived,
        RequestedTypeMismatch,
        Serialization,
        ServerChanged,
        SessionInUse,
        SessionNotFound,
        SkynetIOException,
        SkynetIOTimeOutException,
        SkyNetReturnedAnError,
        StartSessionNoMessage,
        Timeout,
        /// <summary>
        /// TrialEnded is the last member and has the value 43, since there are 44 members counted
        /// from 0; only a member added after it leaves all existing numbers unchanged.
        /// </summary>
        TrialEnded
    }
}
