/*
 * Defines status, priority, recurrence and sensitivity enumerations whose XmlEnum text makes
 * XmlSerializer read and write each member as its number, not its name. In every enum that text
 * equals the member's integer value.
 */
using System;
using System.Xml.Serialization;

namespace PocketInformantLib
{
    [Serializable]
    public enum PIActionEnum
    {
        [XmlEnum("0")]
        None = 0,
        [XmlEnum("1")]
        NextAction = 1,
        [XmlEnum("2")]
        Active = 2,
        [XmlEnum("3")]
        Planning = 3,
        [XmlEnum("4")]
        Delegated = 4,
        [XmlEnum("5")]
        Waiting = 5,
        [XmlEnum("6")]
        Hold = 6,
        [XmlEnum("7")]
        Postponed = 7,
        [XmlEnum("8")]
        Someday = 8,
        [XmlEnum("9")]
        Canceled = 9,
        [XmlEnum("10")]
        Reference = 10,
    }

    /// <summary>
    /// None is 5 and All is 6 rather than 0, so a default-initialized value of this type is
    /// Display.
    /// </summary>
    [Serializable]
    public enum PIAlarmActionEnum
    {
        [XmlEnum("0")]
        Display = 0,
        [XmlEnum("1")]
        Email = 1,
        [XmlEnum("2")]
        Procedure = 2,
        [XmlEnum("3")]
        Sound = 3,
        [XmlEnum("4")]
        SMS = 4,
        [XmlEnum("5")]
        None = 5,
        [XmlEnum("6")]
        All = 6
    }

    [Serializable]
    public enum PIAttendeeStatusEnum
    {
        [XmlEnum("0")]
        NeedsAction = 0,
        [XmlEnum("1")]
        Accepted =  1,
        [XmlEnum("2")]
        Declined = 2,
        [XmlEnum("3")]
        Tentative = 3,
    }

    [Serializable]
    public enum PIBusyStatusEnum
    {
        [XmlEnum("0")]
        Busy = 0,
        [XmlEnum("1")]
        Free = 1,
        [XmlEnum("2")]
        Tentative = 2,
        [XmlEnum("3")]
        OutofOffice = 3,
    }

    [Serializable]
    public enum PIEventStatusEnum
    {
        [XmlEnum("0")]
        Confirmed = 0,
        [XmlEnum("1")]
        Tentative = 1,
        [XmlEnum("2")]
        Canceled = 2,
    }

    /// <summary>
    /// Priority values are sparse, so XML text "10" reads as Medium, while "2" matches no member
    /// and fails to deserialize.
    /// </summary>
    [Serializable]
    public enum PIPriorityEnum
    {
        [XmlEnum("0")]
        None = 0,
        [XmlEnum("1")]
        Top = 1,
        [XmlEnum("5")]
        High = 5,
        [XmlEnum("10")]
        Medium = 10,
        [XmlEnum("15")]
        Low = 15,
    }

    /// <summary>
    /// These members get implicit values 0, 1 and 2 in declaration order, so reordering them
    /// changes their integers but not their XmlEnum text.
    /// </summary>
    [Serializable]
    public enum PIRecurrenceEnum
    {
        [XmlEnum("0")]
        Repeating,
        [XmlEnum("1")]
        Regenerating,
        [XmlEnum("2")]
        Restarting,
    }

    /// <summary>
    /// Implicit numbering gives Daily through Yearly 0 to 3, matching their XmlEnum text.
    /// </summary>
    [Serializable]
    public enum PIRecurrenceRuleEnum
    {
        [XmlEnum("0")]
        Daily,
        [XmlEnum("1")]
        Weekly,
        [XmlEnum("2")]
        Monthly,
        [XmlEnum("3")]
        Yearly,
    }

    [Serializable]
    public enum PISensitivityEnum
    {
        [XmlEnum("0")]
        Normal = 0,
        [XmlEnum("1")]
        Personal = 1,
        [XmlEnum("2")]
        Private = 2,
        [XmlEnum("3")]
        Confidential = 3,
    }
}
