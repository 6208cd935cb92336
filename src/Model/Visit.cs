using System.Threading.Tasks;

namespace WelriVo.Model
{
    public class Visit : Java.Lang.Object
    {
        private int? kundeId;

        public string KindTextDe { get; set; }
        public string KindTextEn { get; set; }
        public string StatusTextDe { get; set; }
        public string StatusTextEn { get; set; }
        public bool Done { get; set; }
        public Phone Address { get; set; }

        // The adapters read the id again while drawing rows, so it is fetched once.
        public async Task<int> GetKundeId()
        {
            if (Address == null)
                return -1;
            return kundeId ??= await WelriVo.CustomerContact.GetKundeId(Address.Id);
        }
    }
}
