using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net;

namespace Fleck.Samples.ConsoleApp
{
    class Server
    {

        static void Main(string[] args)
        {
            string MyName = "";
            MyName = Dns.GetHostName();   //get my own name

            // Get my own ip: 
            IPHostEntry MyHost = Dns.GetHostEntry(MyName); 
            IPAddress [] MyIpAddresses = MyHost.AddressList;


            Console.WriteLine();


            var allSockets = new List<IWebSocketConnection>();

            var host_ip = "ws://" + args[0] + ":" + args[1];

            var WriteFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\"+args[2];
            Console.WriteLine(WriteFilePath);// Application data jesli nie ma tego folderu to trzeba stworzyc recznie

            var server = new WebSocketServer(host_ip);





            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    Console.WriteLine("Open!");
                    lock (allSockets) allSockets.Add(socket);
                };
                socket.OnClose = () =>
                {
                    Console.WriteLine("Close!");
                    lock (allSockets) allSockets.Remove(socket);
                };
                socket.OnMessage = message =>
                {
                    Console.WriteLine(message);
                    // Each message overwrites the same file, so only the latest one is kept.
                    File.WriteAllText(WriteFilePath+"\\\\message", message);
                   
                };
            });

            while(true)
            {
                
                string path = WriteFilePath+"\\action" ;
                if (File.Exists(path))
                {
                    Thread.Sleep(10);
                    try
                    {
                        string contents = File.ReadAllText(path);
                        Console.WriteLine("Contents of WriteText.txt = {0}", contents);
                        // Send under the lock, because OnOpen and OnClose add and remove
                        // connections on other threads, and a List used by two threads at once
                        // breaks.
                        lock (allSockets) foreach (var s1 in allSockets.ToList())
                        {
                             s1.Send(contents);
                        }

                        // Deleting only after every send keeps the file from being sent again on
                        // the next poll; if reading or sending throws, the file stays and is
                        // retried.
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("{0} Exception caught.", e);
                    }
                }

                Thread.Sleep(500);
            }
        }
    }
}
