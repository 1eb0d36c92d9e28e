/*
 * User account data that extends UserBasicInfo and reports changes through INotifyPropertyChanged.
 * Update copies new values under the shared lock. It raises PropertyChanged for Username,
 * Fullname, Policies and Rights only when the value differs. The PriceList accessors take the same
 * lock, so reads and writes of the price list never interleave with an update.
 */
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Users;
using DesktopClient.Shared.Security;
using Newtonsoft.Json;
using System.ComponentModel;

namespace DesktopClient.Shared.Models
{
	public class User : UserBasicInfo, INotifyPropertyChanged
	{
		private readonly object _lock = new();
		private PriceList _priceList;

		public event PropertyChangedEventHandler PropertyChanged;

		public int Id { get; set; }

		public string Email { get; set; }

		public string ScanStorage { get; set; }

		public string Lang { get; set; }

		public string Notes { get; set; }

		public UserPolicies Policies { get; set; }

		/// <summary>
		/// Excluded from JSON serialization by Newtonsoft.Json.
		/// </summary>
		[JsonIgnore]
		public PriceList PriceList
		{
			get
			{
				lock (_lock)
				{
					return _priceList;
				}
			}
			set
			{
				lock (_lock)
				{
					_priceList = value;
				}
			}
		}

		public Rights Rights { get; set; }

		public bool HasManageSettingsRights => Rights.HasFlag(Rights.ManageSettings);

		public void Update(int id, string username, string fullname, UserPolicies policies, Rights rights)
		{
			lock (_lock)
			{
				if (Id != id)
				{
					// A change of Id raises no PropertyChanged event.
					Id = id;
				}

				if (Username != username)
				{
					Username = username;
					// Handlers run while the lock is held, so they should not wait on another
					// thread that uses this user.
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Username)));
				}

				if (Fullname != fullname)
				{
					Fullname = fullname;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Fullname)));
				}

				if (Policies != policies)
				{
					Policies = policies;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Policies)));
				}

				if (Rights != rights)
				{
					Rights = rights;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Rights)));
				}
			}
		}
	}
}
