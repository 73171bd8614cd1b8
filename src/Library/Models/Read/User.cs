/*
 * User profile from the service, mapped from short JSON keys to fuller property names such as
 * empId to EmployeeId and telNo to TelephoneNumber.
 */
using Newtonsoft.Json;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read
{
    public class User
    {
        #region Public Properties

        /// <summary>
        /// OnBrowseSetting stores UserId as the Username setting and shows FullName in the list. A
        /// null id is left out on serialization.
        /// </summary>
        [JsonProperty("userId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string UserId { get; set; }

        [JsonProperty("empId")]
        public string EmployeeId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("middleName")]
        public string MiddleName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        [JsonProperty("designation")]
        public string Designation { get; set; }

        [JsonProperty("telNo")]
        public string TelephoneNumber { get; set; }

        [JsonProperty("extNo")]
        public string ExtensionNumber { get; set; }

        [JsonProperty("emailAdd")]
        public string EmailAddress { get; set; }

        #endregion
    }
}
