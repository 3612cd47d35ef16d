using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using ValdaRen.LocResources;

namespace ValdaRen.Model
{
    /// <summary>
    /// One field of the user's profile. MappingId tells the fixed fields apart: -1 first name,
    /// -2 last name, -3 unique id, -4 picture URL, -5 privacy terms URL; other fields are the
    /// organisation's own. Type is "String", "Dropdown" or "Multiselect".
    /// </summary>
    public class UserProfileItem
    {
        private object value;

        public string Name { get; set; }

        /// <summary>
        /// The field's value: a string, or a List of strings for a Multiselect field (a JSON
        /// array read back is turned into such a list).
        /// </summary>
        public object Value
        {
            get { return value; }
            set { this.value = value is JArray array ? array.ToObject<List<string>>() : value; }
        }
        public string Type { get; set; }
        public bool Mandatory { get; set; }
        public bool Editable { get; set; }
        public int MappingId { get; set; }
        public int DisplayOrder { get; set; }

        /// <summary>
        /// The choices of a Dropdown or Multiselect field.
        /// </summary>
        public List<string> PossibleValues { get; set; }

        /// <summary>
        /// Name and value read together, e.g. by a screen reader.
        /// </summary>
        [JsonIgnore]
        public string NameAndValue => Name + " " + (Value is List<string> values ? string.Join(", ", values) : Value?.ToString());

        /// <summary>
        /// The label shown beside a field that need not be filled in.
        /// </summary>
        [JsonIgnore]
        public string OptionalLabel => $"({AppResource.Optional})";
    }

    /// <summary>
    /// The user's profile: the server sends ProfileFields; the device stores them as
    /// ProfileFieldsJson in one row keyed by the user's unique id.
    /// </summary>
    public class UserProfileModel
    {
        [PrimaryKey]
        public string UniqueIdentifier { get; set; }

        [Ignore]
        public List<UserProfileItem> ProfileFields { get; set; }
        public string ProfileFieldsJson { get; set; }
    }

    /// <summary>
    /// One profile field as stored before version 8 of the database.
    /// </summary>
    public class ProfileElement
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool Mandatory { get; set; }
        public bool Editable { get; set; }
        public int MappingId { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// A new profile picture to upload: the image data and its file extension.
    /// </summary>
    public class ProfilePicture
    {
        public System.IO.Stream profileImage { get; set; }
        public string extension { get; set; }
    }
}
