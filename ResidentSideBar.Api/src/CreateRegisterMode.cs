/*
 * Plain data passed to IRegister.CreateRegisterItem; its public fields have no defaults or checks.
 */
namespace ResidentSideBar.Api
{
    public class CreateRegisterMode
    {
        public string Id;
        public string Title;
        public string Iconpath;
        public string Exepath;
        public string Params;//可选
        public bool IsNeedPosition;
        public bool IsNew; //是否是新的layer
    }
}
