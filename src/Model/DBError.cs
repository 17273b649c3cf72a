/*
 * Data shape that carries one error message text.
 */
namespace norvinia.Model
{
    public class DBError
    {
        public string message { get; set; }
    }
}
