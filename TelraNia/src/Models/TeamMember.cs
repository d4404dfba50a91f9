namespace TelraNia.Models
{
    /// <summary>
    /// A member of a SingleTeam; same JSON as SimpleUser, adds no members.
    /// </summary>
    public class TeamMember : SimpleUser
    {
    }
}
