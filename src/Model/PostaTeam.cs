/*
 * Display name and position of one team member.
 */
namespace norvinia.Model
{
    public class PostaTeam
    {
        public string DisplayName { get; set; }
        public string Position { get; set; }
    }
}
