/*
 * Pairs a Windows device named on the command line and prints the outcome as JSON. Main first
 * registers an assembly resolver that loads dependencies from embedded resources. It then calls
 * PairService.GetResult, which reads -id, -kind and -level through CommandArgParse, runs the WinRT
 * custom pairing call and serializes a PairResult. Status 20 marks bad arguments, -1 a failure
 * escaping the pairing task, and -2 an exception from PairAsync; otherwise Status is the numeric
 * pairing result status.
 */
using Newtonsoft.Json;
 using System;
 using System.Reflection;
 using System.Runtime.CompilerServices;
 using System.Runtime.InteropServices;
 using System.Threading.Tasks;
 using Windows.Devices.Enumeration;

 namespace BlueToothService
 {
     public class CommandArgParse
     {
         /// <summary>
         /// Returns the value either from the next argument, with quotes trimmed ("-id" "abc" gives
         /// abc), or glued to the flag ("-idabc" gives abc). It returns an empty string when the
         /// flag is absent or is the last argument. Because of the prefix test, a longer flag that
         /// starts with arg also matches.
         /// </summary>
         public static string GetArgument(string[] args, string arg)
         {
             var isValueNext = false;
             foreach (var argument in args)
             {
                 if (isValueNext)
                 {
                     return argument.Trim('"');
                 }
                 if (argument.Equals(arg, StringComparison.InvariantCultureIgnoreCase))
                 {
                     isValueNext = true;
                 }
                 else if (argument.StartsWith(arg, StringComparison.InvariantCultureIgnoreCase))
                 {
                     return argument.Substring(arg.Length).Trim();
                 }
             }
             return string.Empty;
         }
     }

     public partial class PairService
     {

         public string GetResult()
         {
             string[] commandLineArgs = Environment.GetCommandLineArgs();
             var pairResult = new PairResult()
             { Status = 20, Message = "Param Error" };
             var id = CommandArgParse.GetArgument(commandLineArgs, "-id");
             // A missing or non-numeric kind or level, or a blank id, returns the preset Status 20
             // result without touching WinRT.
             if ( !int.TryParse(CommandArgParse.GetArgument(commandLineArgs, "-kind"),out var kind) 
               || !int.TryParse(CommandArgParse.GetArgument(commandLineArgs,"-level"), out var level) 
               || string.IsNullOrWhiteSpace(id))
             {
                 return JsonConvert.SerializeObject(pairResult);
             }
             try
             {
                 // Result blocks until the task finishes and wraps failures in an
                 // AggregateException, so the catch below also reports the inner exception's
                 // message.
                 pairResult = PairSpecifyDevice(id, kind, level).Result;
             }
             catch (Exception ex)
             {
                 pairResult.Status = -1;
                 pairResult.Message = "WinRT Internal Error." + " InnerExceptionMessage : "+ex.InnerException?.Message+ " ExceptionMessage: " + ex.Message;
             }
             return JsonConvert.SerializeObject(pairResult);
         }

         private async Task<PairResult> PairSpecifyDevice(string id, int kind,int level)
         {
             var bluetoothDevice = await DeviceInformation.CreateFromIdAsync(id);
             DevicePairingResult devicePairingResult;
             // The handler is attached before PairAsync because custom pairing raises
             // PairingRequested during that call.
             bluetoothDevice.Pairing.Custom.PairingRequested += Custom_OnPairingRequested;
             try
             {
                 // kind and level are cast directly to the WinRT enums with no range check.
                 devicePairingResult =await bluetoothDevice.Pairing.Custom.PairAsync((DevicePairingKinds)(kind), (DevicePairingProtectionLevel)(level));
             }
             catch (Exception ex)
             {
                 return new PairResult() { Status=-2, Message = "PairException : "+ex.Message };
             }
            return new PairResult() { Status = (int)devicePairingResult.Status, Message = $"{devicePairingResult.Status}" };
         }

     }

     class Program
     {
         static void Main(string[] args)
         {
             AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
             var service = new PairService();
             Console.WriteLine(service.GetResult());
         }


         private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
         {
             var assemblyName = new AssemblyName(args.Name).Name;
             // Satellite resource assemblies are not looked up in the embedded table.
             if (assemblyName.EndsWith("resources"))
             {
                 return null;
             }
             // Resource keys use underscores in place of dots, so a name like Foo.Bar is looked up
             // as Foo_Bar.
             assemblyName = assemblyName.Replace(".", "_");
             var bytes = ResourcesExtension.GetResource(assemblyName);
             if (bytes == null || bytes.Length == 0)
             {
                 return null;
             }
             return Assembly.Load(bytes);
         }
     }
     internal class ResourcesExtension : Resources
     {
         internal static byte[] GetResource(string name)
         {
             // A name with no matching resource yields null, which the resolver treats as not
             // found.
             return (byte[])Resources.ResourceManager.GetObject(name, Resources.Culture);
         }
     }

 }
