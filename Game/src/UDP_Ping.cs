/*
 * Measures UDP round-trip times to game hosts. SendPing sends an increasing counter as text and
 * records its send time under "ip:port:counter". A background thread matches echoed replies
 * against that key and queues the elapsed milliseconds. GetResponses is polled to collect them,
 * along with entries older than the timeout as failed results. Both threads share the dictionaries
 * under lock(this).
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using System.Diagnostics;

using System;
public class UDP_Ping {
    public class ResponseData {
        public string ip;
        public int port;
        public bool failed;
        /// <summary>
        /// Round trip in milliseconds, or -1 for a timed-out request.
        /// </summary>
        public long pingtime;

        public ResponseData(string ip, int port, bool failed, long pingtime)
        {
            this.ip = ip;
            this.port = port;
            this.failed = failed;
            this.pingtime = pingtime;
        }
    }

    private volatile UdpClient udpclient;
    private volatile bool destroy;
    private int counter = 0;
    private volatile Stopwatch watch = new Stopwatch();
    private volatile Dictionary<string, long> sendRequests = new Dictionary<string, long>();
    private volatile List<ResponseData> receivedRequests = new List<ResponseData>();
    /// <summary>
    /// In milliseconds; a request is reported as failed only once its age exceeds this.
    /// </summary>
    private int timeout = 1000;

    public UDP_Ping()
    {
        // Port 0 binds to any free local port.
        udpclient = new UdpClient(0);
        // The receive timeout makes Receive give up every 500 ms, so the thread rechecks destroy.
        udpclient.Client.ReceiveTimeout = 500;
        udpclient.Client.SendTimeout = 500;       
        
        watch.Start();
        Thread t = new Thread(ReveiveThread);
        t.Start();
    }

    public void SendPing(string ipadress, int port)
    {
        string data = "" + (counter++);
        byte[] datab = Encoding.ASCII.GetBytes(data);
        udpclient.Send(datab, datab.Length, ipadress, port);
        string address = ipadress + ":" + port;

        string addressid = address + ":" + data;
        lock (this)
        {            
            sendRequests.Add(addressid, watch.ElapsedMilliseconds);
        }
    }

    public List<ResponseData> GetResponses()
    {
        List<ResponseData> res = new List<ResponseData>();
        
        lock (this)
        {
            List<string> timedout = new List<string>();
            foreach (string key in sendRequests.Keys)
            {
                // Sent at 200 ms and checked at 1250 ms gives 1050, which is over 1000, so the
                // request counts as timed out.
                if (watch.ElapsedMilliseconds - sendRequests[key] > timeout)
                {
                    timedout.Add(key);
                }
            }

            foreach (string key in timedout)
            {
                sendRequests.Remove(key);
                string[] aids = key.Split(new char[] { ':' });
                // Recovers ip and port by splitting the key at ':'.
                res.Add(new ResponseData(aids[0], int.Parse(aids[1]), true, -1));
            }

            foreach (ResponseData rd in receivedRequests)
            {
                res.Add(rd);
            }
            // Each success is returned once.
            receivedRequests.Clear();
        }        
        return res;
    }

    public void Destroy()
    {
        udpclient.Close();
        destroy = true;
    }

    private void ReveiveThread()
    {
        while (destroy == false)
        {
            try
            {
                IPEndPoint ep = new IPEndPoint(0, 0);
                byte[] data = udpclient.Receive(ref ep);

                string payload = Encoding.UTF8.GetString(data);
                string address = ep.Address + ":" + ep.Port + ":" + payload;
                lock (this)
                {
                    // Replies that were never sent, already timed out or already answered are
                    // ignored.
                    if (sendRequests.ContainsKey(address))
                    {
                        long time = sendRequests[address];
                        sendRequests.Remove(address);
                        receivedRequests.Add(new ResponseData(ep.Address.ToString(), ep.Port, false, watch.ElapsedMilliseconds - time));
                    }
                }            
            }
            catch (System.Net.Sockets.SocketException)
            {                
            }
            catch (Exception e)
            {
                MonoBehaviour.print("Udp Ping Unexpected Exception: " + e.Message + " " + e.Source + " type " + e.GetType());
                // Any other error stops the thread for good.
                break;
            }
        }
        MonoBehaviour.print("UdpPing Thread exit");
    }
}
