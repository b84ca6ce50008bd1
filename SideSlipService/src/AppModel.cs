/*
 * An immutable launch entry of name, executable path and arguments, with null arguments stored as
 * empty text; only Shortcut can change after construction.
 */
namespace SideSlipService;
public class AppModel
{
    public AppModel(string name, string fileName, string args)
    {
        AppName = name;
        ExePath = fileName;
        Arguments = args ?? "";
    }
    public string AppName { get; }
    public string ExePath { get; }
    public string Arguments { get; }
    public string Shortcut { get; set; } = string.Empty;
}
