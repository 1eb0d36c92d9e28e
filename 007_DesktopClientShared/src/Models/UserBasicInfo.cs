/*
 * Basic user identity with a username and full name, either possibly null.
 */
namespace DesktopClient.Shared.Models
{
    public class UserBasicInfo
    {
        public string? Username { get; set; }
        public string? Fullname { get; set; }
    }
}
