/*
 * Strings are written and read by a section-and-key pair.
 */
namespace ResidentSideBar.Api.Interface
{
    public interface IConfig
    {
        void Write(string section, string key, string value);
        string Read(string section, string key);
    }
}
