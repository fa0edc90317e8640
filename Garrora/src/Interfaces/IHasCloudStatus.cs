/*
 * Exposes an eSkynetStatus value and a string SkynetStatusFriendly.
 */
namespace Garrora.Interfaces
{
    public interface IHasCloudStatus
    {
        #region Properties

        string SkynetStatusFriendly { get; }

        eSkynetStatus SkynetStatus { get; }

        #endregion Properties
    }
}
