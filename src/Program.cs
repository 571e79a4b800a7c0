/*
 * Runs one card or face operation on a device from command-line arguments. It builds connection
 * settings from the first four arguments and creates an instance through Startup. It then picks a
 * create, remove, enroll or remove-face call from the fifth argument and finally disposes the
 * instance. Each call receives an ExpandoObject holding the instance plus whichever optional
 * fields the arguments supply.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Dynamic;
namespace ExeProgram
{
    class Program
    {
        private static void Handler(string[] args)
        {
            System.IO.File.AppendAllText("D:\\Demo\\test.log", "Start...");
            dynamic instances = new ExpandoObject();
            // Arguments 0 to 4 are read by index with no length check, so fewer than five
            // arguments throws IndexOutOfRangeException.
            instances.ip = args[0];
            instances.port = args[1];
            instances.account = args[2];
            instances.password = args[3];
            LibHikvisionAcsGateWay.Startup mInstance = new LibHikvisionAcsGateWay.Startup();
            Task<object> instanceTask = mInstance.CreateInstance(instances);
            dynamic param = new ExpandoObject();
            // Result blocks until CreateInstance completes; the same completed result is read
            // again for disposal at the end.
            param.instance = instanceTask.Result;
            var type = args[4];
            switch(type)
            {
                case "CreateCardItem":
                case "RemoveCardItem":
                    {
                        // Optional fields are nested by argument count, so each needs all earlier
                        // ones: a start date needs at least 11 arguments (indices 8 to 10 as year,
                        // month, day, at midnight) and an end date at least 14.
                        if(args.Length >= 6)
                        {
                            param.cardno = args[5];
                            if(args.Length >= 7)
                            {
                                param.employeeno = args[6];
                                if (args.Length >= 8)
                                {
                                    param.name = args[7];
                                    if (args.Length >= 11) {
                                        param.start = new DateTime(int.Parse(args[8]), int.Parse(args[9]), int.Parse(args[10]), 0, 0, 0);
                                        if (args.Length >= 14)
                                        {
                                            param.end = new DateTime(int.Parse(args[11]), int.Parse(args[12]), int.Parse(args[13]), 0, 0, 0);
                                        }
                                    }
                                }
                            }
                        }
                        if (type == "CreateCardItem") {
                            mInstance.CreateCardItem(param);
                        } else {
                            mInstance.RemoveCardItem(param);
                        }
                        break;
                    }
                case "EnrollFace":
                case "RemoveFace":
                    {
                        if(args.Length >= 6)
                        {
                            param.cardno = args[5];
                            if (args.Length >= 7)
                            {
                                // Argument 6 is a file path; its bytes become buffer and their
                                // count facelen, so a 2048-byte file gives facelen 2048.
                                param.buffer = System.IO.File.ReadAllBytes(args[6]);
                                param.facelen = param.buffer.Length;
                            }
                        }
                        if (type == "EnrollFace")
                        {
                            mInstance.EnrollFace(param);
                        }
                        else
                        {
                            mInstance.RemoveFace(param);
                        }
                        break;
                    }
            }
            
            // An operation name matching no case makes no call, but disposal still runs.
            dynamic dispose = new ExpandoObject();
            dispose.instance = instanceTask.Result;
            mInstance.DisposeInstance(dispose);
        }

        static void Main(string[] args)
        {
            Handler(args);
        }
    }
}
