namespace WelriVo
{
    public class AuthenticationToken
    {
        public string User
        {
            get; set;
        }

        public string HwId
        {
            get; set;
        }

        public string ClientVersion
        {
            get; set;
        }
    }
}
