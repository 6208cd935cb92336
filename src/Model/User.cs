/*
 * User data returned by the server: optional VertreterId and Fremdquelle.
 */
namespace WelriVo.Model
{
    public class User
    {
        public int? VertreterId { get; set; }
        public string Fremdquelle { get; set; }
    }
}
