using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Models
{
    /// <summary>
    /// Contains the method, method setting, and setting info
    /// </summary>
    public class Method_MethodSetting_Setting
    {
        /// <summary>
        /// Unique ID on the mobile or tablet device
        /// </summary>
        [JsonProperty("MobileID")]
        [PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// Server generated ID
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }
        /// <summary>
        /// Has no JsonProperty but is public, so Newtonsoft still serializes it as "Version".
        /// </summary>
        public int Version { get; set; }

		#region Method

		/// <summary>
		/// The fields of the method, the method setting and the setting are flattened into one row.
		/// A method with several settings therefore appears once per setting.
		/// </summary>
		[JsonProperty("Name")]
		public string Name { get; set; }

		[JsonProperty("Ref")]
		public string Ref { get; set; }

		[JsonProperty("MethodCategory")]
		public int MethodCategory { get; set; }

		[JsonProperty("OrganisationID")]
		public int OrganisationID { get; set; }

		#endregion

		#region MethodSetting

		/// <summary>
		/// MethodID points back to the method. ID may not be the method's own id.
		/// </summary>
		[JsonProperty("MethodID")]
		public int MethodID { get; set; }

		[JsonProperty("Value")]
		public string Value { get; set; }

		#endregion
		#region Setting

		[JsonProperty("SettingID")]
		public int SettingID { get; set; }

		#endregion

	}
}
