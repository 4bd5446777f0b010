/*
 * Holds the account and task records exchanged with the Toodledo service, and maps each one to XML
 * and JSON. Every wire value is kept as a public string field under its wire name. Typed
 * properties parse those strings on each read into DateTime, enum or int values using the
 * ToodleDoService timestamp helpers, and setters turn typed values back into strings. A year of
 * 4501 is the marker that clears a date to "0". Typed properties are marked JsonIgnore, and on
 * tasks also XmlIgnore, so only the string fields are sent.
 */
namespace ToodledoLib
{
	using System;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	
	using System.Security.Cryptography;
	using System.Web;

	using Newtonsoft.Json;

	/// <summary>
	/// Base for account and task records, supplying the shared id element.
	/// </summary>
	public class ToodleDoEntity
    {
		[XmlElement]
        public string id;
    }

	[XmlRoot("account")]
    public class ToodleDoAccountInfo: ToodleDoEntity
    {
		[XmlElement]
        public string userid;
		[XmlElement]
        public string alias;
		[XmlElement]
        public string pro;
		[XmlElement]
        public string dateformat;
		[XmlElement]
        public string hidemonths;
		[XmlElement]
        public string hotlistpriority;
		[XmlElement]
        public string hotlistduedate;
		[XmlElement]
        public string hotliststar;
		[XmlElement]
        public string hotliststatus;
		[XmlElement]
        public string showtabnums;

        /// <summary>
        /// Parses hotlistduedate with int.Parse on every read; that field has no default, so
        /// reading this before it is filled throws.
        /// </summary>
        [JsonIgnore]
        public DateTime LastListDueDate
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.hotlistduedate));
            }
        }

		/// <summary>
		/// These fields start at "0", so when a response leaves an element out, the matching getter
		/// below still parses "0" instead of throwing on null.
		/// </summary>
		[XmlElement]
        public string lastedit_folder = "0";
		[XmlElement]
        public string lastedit_context = "0";
		[XmlElement]
        public string lastedit_goal = "0";
		[XmlElement]
        public string lastedit_location = "0";
		[XmlElement]
        public string lastedit_task = "0";
		[XmlElement]
        public string lastdelete_task = "0";
		[XmlElement]
        public string lastedit_notebook = "0";
		[XmlElement]
        public string lastdelete_notebook = "0";

        [JsonIgnore]
        public DateTime LastEditFolder
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.lastedit_folder));
            }
        }
        [JsonIgnore]
        public DateTime LastEditContext
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.lastedit_context));
            }
        }

        [JsonIgnore]
        public DateTime LastEditGoal
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.lastedit_goal));
            }
        }
        [JsonIgnore]
        public DateTime LastEditLocation
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.lastedit_location));
            }
        }
        [JsonIgnore]
        public DateTime LastEditTask
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.lastedit_task));
            }
        }
        [JsonIgnore]
        public DateTime LastDeleteTask
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.lastdelete_task));
            }
        }
        [JsonIgnore]
        public DateTime LastEditNotebook
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.lastedit_notebook));
            }
        }
        [JsonIgnore]
        public DateTime LastDeleteNotebook
        {
            get
            {
                return ToodleDoService.ConvertFromUnixTimestamp( int.Parse(this.lastdelete_notebook));
            }
        }
    }

    /// <summary>
    /// Binds a task element down to its id alone; any other child elements are not mapped to
    /// members.
    /// </summary>
    [XmlRoot("task")]
    public class ToodleDoTaskId
    {
		[XmlElement]
        public string id;
    }

	[XmlRoot("task")]
    public class ToodleDoTask: ToodleDoEntity
    {
        /// <summary>
        /// The numeric values are the codes stored as text in the status field; the Status property
        /// converts between the two.
        /// </summary>
        public enum ToodleDoTaskStatus
        {
            None = 0,
            NextAction = 1,
            Active = 2,
            Planning = 3,
            Delegated = 4,
            Waiting = 5,
            Hold = 6,
            Postponed = 7,
            Someday = 8,
            Canceled = 9,
            Reference = 10
        }

        /// <summary>
        /// Priority codes run from -2 to 3 and are stored as text in the priority field.
        /// </summary>
        public enum ToodleDoTaskPriority
        {
            None = -2,
            Negative = -1,
            Low = 0,
            Medium = 1,
            High = 2,
            Top = 3
        }

        public enum ToodleDoTaskRepeat
        {
            NoRepeat = 0,
            Weekly = 1,
            Monthly = 2,
            Yearly = 3,
            Daily = 4,
            Biweekly = 5,
            Bimonthly = 6,
            Semiannually = 7,
            Quarterly = 8,
            WithParent = 9
        }
        
		/// <summary>
		/// Uses the element and JSON name "ref", which cannot be a C# identifier, so the field is
		/// named refid.
		/// </summary>
		[XmlElement("ref"), JsonProperty("ref")]
        public string refid;
		[XmlElement]
        public string title;
		[XmlElement]
        public string folder;
		[XmlElement]
        public string context;
		[XmlElement]
        public string goal;
		[XmlElement]
        public string location;
		[XmlElement]
        public string priority;
		[XmlElement]
        public string status;
		[XmlElement]
        public string star;
		[XmlElement]
        public string duration;
		[XmlElement]
        public string remind;
		[XmlElement]
        public string starttime;
		[XmlElement]
        public string duetime;
		[XmlElement]
        public string completed;
		[XmlElement]
        public string duedatemod;
		[XmlElement]
        public string repeat;
		/// <summary>
		/// XML element names are case-sensitive, so repeatFrom and repeatfrom below bind two
		/// different elements.
		/// </summary>
		[XmlElement]
        public string repeatFrom;
		[XmlElement]
        public string tag; 
		[XmlElement]
        public string duedate;
		[XmlElement]
        public string startdate;
		[XmlElement]
        public string note;
		[XmlElement]
        public string parent;
		[XmlElement]
        public string meta;
		[XmlElement]
        public string modified;
		[XmlElement]
        public string order;
		[XmlElement]
        public string children;
		[XmlElement]
        public string repeatfrom;
		[XmlElement]
        public string length;
		[XmlElement]
        public string timer;
		[XmlElement]
        public string timeron;
		[XmlElement]
        public string added;

        [JsonIgnore]
        [XmlIgnore]
        public DateTime Created
        {
            get
            {
                // Uses int.Parse, so a null or empty added value throws rather than returning a
                // default.
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.added));
            }
        }

        /// <summary>
        /// Sets only the day: the date's midnight goes into duedate and duetime is reset to "0". A
        /// year of 4501 clears both fields instead.
        /// </summary>
        public void SetDueDate(DateTime date)
        {
            if (date.Year == 4501)
            {
                this.duedate = "0";
                this.duetime = "0";
                return;
            }
            this.duedate = ((long)ToodleDoService.ConvertToUnixTimestamp(date.Date)).ToString();
            this.duetime = "0";
        }
        [JsonIgnore]
        [XmlIgnore]
        public DateTime DueDate
        {
            get
            {
                // The DueDate getter does not check HasDueDate, so a null duedate throws. Callers
                // should test HasDueDate first.
                DateTime date = ToodleDoService.ConvertFromUnixTimestamp(long.Parse(this.duedate));
                if (!String.IsNullOrEmpty(this.duetime)) {
                    DateTime time = ToodleDoService.ConvertFromUnixTimestamp(long.Parse(this.duetime));
                    // Joins the calendar day of duedate with the time of day of duetime. For
                    // example, if duetime converts to some date at 14:30, the result is the due
                    // day at 14:30.
                    return date.Date.AddTicks(time.TimeOfDay.Ticks);
                }
                return date.Date;
            }
            set
            {
                // Unlike SetDueDate, this setter also keeps the time. duedate gets the value's
                // midnight and duetime gets the full value, which the getter later reduces to its
                // time of day.
                if (value.Year == 4501)
                {
                    this.duedate = "0";
                    this.duetime = "0";
                    return;
                }
                this.duedate = ((long)ToodleDoService.ConvertToUnixTimestamp(value.Date)).ToString();
                this.duetime = ((long)ToodleDoService.ConvertToUnixTimestamp(value)).ToString();
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public bool IsRepeating
        {
            get
            {
                // Treats both "0" and a null or empty string as not repeating.
                return this.repeat != "0" && !String.IsNullOrEmpty(this.repeat);
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public bool HasDueDate
        {
            get
            {
                // Treats both "0" and a null or empty string as having no due date.
                return this.duedate != "0" && !String.IsNullOrEmpty(this.duedate);
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public bool HasStartDate
        {
            get
            {
                return this.startdate != "0" && !String.IsNullOrEmpty(this.startdate);
            }
        }
        [JsonIgnore]
        [XmlIgnore]
        public DateTime StartDate
        {
            get
            {
                // No HasStartDate check is made here either, so a null startdate throws. starttime
                // adds the time of day in the same way duetime does for DueDate.
                DateTime date = ToodleDoService.ConvertFromUnixTimestamp(long.Parse(this.startdate));
                if (!String.IsNullOrEmpty(this.starttime))
                {
                    DateTime time = ToodleDoService.ConvertFromUnixTimestamp(long.Parse(this.starttime));
                    return date.Date.AddTicks(time.TimeOfDay.Ticks);
                }
                return date.Date;
            }
            set
            {
                // The year-4501 marker clears only startdate. The setter never writes starttime,
                // so any existing starttime value stays.
                if (value.Year == 4501)
                {
                    this.startdate = "0";
                    return;
                }
                // Stores only the day, so any time of day in value is dropped.
                this.startdate = ((long)ToodleDoService.ConvertToUnixTimestamp(value.Date)).ToString();
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime ModifiedDate
        {
            get
            {
                // An empty modified value yields DateTime.MinValue instead of a parse error.
                if (String.IsNullOrEmpty(this.modified))
                {
                    return DateTime.MinValue;
                }
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.modified));
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public DateTime CompletedDate
        {
            get
            {
                // Uses int.Parse, so a null completed value throws here, even though the Completed
                // property reports true for it.
                return ToodleDoService.ConvertFromUnixTimestamp(int.Parse(this.completed));
            }
            set
            {
                // Clearing with the year-4501 marker writes "0", which the Completed property then
                // reads as not completed.
                if (value.Year == 4501)
                {
                    this.completed = "0";
                    return;
                }
                // Stores the full timestamp, time of day included, unlike the date-only StartDate
                // setter.
                this.completed = ((long)ToodleDoService.ConvertToUnixTimestamp(value)).ToString();
            }
        }
        [JsonIgnore]
        [XmlIgnore]
        public bool Completed
        {
            get
            {
                // Only the exact string "0" counts as not completed; null, empty or any other text
                // reads as completed.
                return (this.completed != "0");
            }
        }
        [JsonIgnore]
        [XmlIgnore]
        public ToodleDoTaskStatus Status
        {
            get
            {
                // An empty status maps to None. Otherwise Enum.Parse accepts a numeric code such
                // as "5" (Waiting) or a member name. It also accepts numbers with no defined
                // member, and throws on any other text.
                if (String.IsNullOrEmpty(this.status))
                    return ToodleDoTaskStatus.None;
                return (ToodleDoTaskStatus)Enum.Parse(typeof(ToodleDoTaskStatus), this.status);
            }
            set
            {
                // Writes the numeric code, not the name, so the stored text matches what the
                // service sends.
                this.status = ((int)value).ToString();
            }
        }
        [JsonIgnore]
        [XmlIgnore]
        public ToodleDoTaskPriority Priority
        {
            get
            {
                // Unlike Status, no empty check is made, so a null or empty priority makes
                // Enum.Parse throw.
                return (ToodleDoTaskPriority)Enum.Parse(typeof(ToodleDoTaskPriority), this.priority);
            }
            set
            {
                this.priority = ((int)value).ToString();
            }
        }
        [JsonIgnore]
        [XmlIgnore]
        public int Length
        {
            get
            {
                // A missing length reads as 0, and the setter always writes a decimal string back.
                if (!String.IsNullOrEmpty(this.length))
                {
                    return int.Parse(this.length);
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                this.length = value.ToString();
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public int Remind
        {
            get
            {
                // A missing remind value reads as 0. Text that is present but not numeric still
                // makes int.Parse throw.
                if (!String.IsNullOrEmpty(this.remind))
                {
                    return int.Parse(this.remind);
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                this.remind = value.ToString();
            }
        }
        
	}

    /// <summary>
    /// Exception type that carries only a message. It is used to report credentials that were
    /// rejected.
    /// </summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message)
            : base(message)
        { }
    }
}
