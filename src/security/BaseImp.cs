/*
 * Supplies the shared services of the classes built on it. GetResult records each result text in
 * one list shared by every instance and thread. WriteEventLog appends lines to the file named in
 * TSTConfigImp's settings, under that class's lock. Timing events live in a list the caller owns:
 * StartStadisticsEvent returns the position that AddResultStadisticsEvent and EndStadisticsEvent
 * then use, and CreateXMLStatictics turns the list into XML. GetProxyOfCall and SerializeObject
 * are independent helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace com.renterix.security
{
    /// <summary>
    /// Base of every implementation and communication class: result messages, the event log
    /// and the statistics of each job.
    /// </summary>
    public class BaseImp
    {
        /// <summary>
        /// The first seven values take 0 to 6 in order, so the explicit 7 continues the sequence.
        /// The XML report writes each value by its name, not its number.
        /// </summary>
        public enum StadisticsEventType
        {
            CMSSign,
            CheckCertificateDate,
            CreateTimeStamp,
            Hash,
            ProcessingEvent,
            VerifyRevocationCertificate,
            VerifyTimeStamp,
            _7_RequestTsa = 7
        }

        /// <summary>
        /// Messages recorded by GetResult, handed out by TSTConfig.GetMessages.
        /// </summary>
        internal static readonly List<string> mensajes = new List<string>();

        /// <summary>
        /// The last result message.
        /// </summary>
        public string resultEvent;

        /// <summary>
        /// This runs once, before the type is first used. It makes Encoding.GetEncoding(1252)
        /// available on .NET (Core), where that lookup throws NotSupportedException without the
        /// provider.
        /// </summary>
        static BaseImp()
        {
            // The TSA and OCSP answers are read with code page 1252.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// The lock is needed because List is not thread-safe and the list is static. Nothing here
        /// removes entries. The message comes back unchanged, so a caller can record it and use it
        /// in one expression.
        /// </summary>
        public static string GetResult(string message)
        {
            lock (mensajes)
            {
                mensajes.Add(message);
            }
            return message;
        }

        public void WriteEventLog(string message, MethodBase method)
        {
            // Holding the lock across the size check, the delete and the append keeps lines from
            // interleaving and keeps one thread from deleting the file while another writes to it.
            lock (TSTConfigImp.bloqueo)
            {
                // A missing path or a level of zero or less turns logging off; no other level is
                // compared here.
                if (TSTConfigImp.logPath == null || TSTConfigImp.logLevel <= 0)
                {
                    return;
                }
                try
                {
                    FileInfo log = new FileInfo(TSTConfigImp.logPath);
                    // The size is checked before writing, so the file can pass the limit by one
                    // line. With a limit of 1000 and a file of 1000 bytes, the file is deleted and
                    // the next line starts a fresh one. A limit of zero or less never deletes.
                    if (TSTConfigImp.maxFileSize > 0 && log.Exists && log.Length >= TSTConfigImp.maxFileSize)
                    {
                        log.Delete();
                    }
                    string origen = string.Empty;
                    if (method != null)
                    {
                        // For example, "BaseImp.WriteEventLog". With no method the origin is
                        // empty, and the line then has two spaces after the time.
                        origen = method.DeclaringType.Name + "." + method.Name;
                    }
                    File.AppendAllText(TSTConfigImp.logPath, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + " " + origen + " " + message + Environment.NewLine);
                }
                catch (Exception)
                {
                    // A log that cannot be written never stops the job.
                }
            }
        }

        /// <summary>
        /// The index stays valid only while the list is appended to. For example, a list holding 2
        /// events returns 2. ClearStadisticsEvent makes earlier indexes point past the end.
        /// </summary>
        public int StartStadisticsEvent(ref List<StadisticsEvent> events, StadisticsEventType type)
        {
            StadisticsEvent evento = new StadisticsEvent();
            evento.Type = type;
            evento.Start = DateTime.UtcNow;
            events.Add(evento);
            return events.Count - 1;
        }

        public void EndStadisticsEvent(ref List<StadisticsEvent> events, int index)
        {
            events[index].End = DateTime.UtcNow;
        }

        /// <summary>
        /// The result is added before End is stamped.
        /// </summary>
        public void EndStadisticsEvent(ref List<StadisticsEvent> events, int index, string result)
        {
            AddResultStadisticsEvent(ref events, index, result);
            EndStadisticsEvent(ref events, index);
        }

        public void AddResultStadisticsEvent(ref List<StadisticsEvent> events, int index, string result)
        {
            events[index].Results.Add(result);
        }

        public void ClearStadisticsEvent(ref List<StadisticsEvent> events)
        {
            events.Clear();
        }

        /// <summary>
        /// Only the references are copied, so both lists share the same event objects, and a later
        /// End on one shows in the other.
        /// </summary>
        public void CopyStadisticsEvent(List<StadisticsEvent> from, ref List<StadisticsEvent> to)
        {
            to.AddRange(from);
        }

        /// <summary>
        /// The duration is cast to long, which drops the fraction: a start of 10:00:00.000 and an
        /// end of 10:00:01.2507 give 1250. An event that was never ended keeps the default End, so
        /// its duration is negative.
        /// </summary>
        public string CreateXMLStatictics(List<StadisticsEvent> events)
        {
            XElement raiz = new XElement("Stadistics");
            foreach (StadisticsEvent evento in events)
            {
                XElement elemento = new XElement("Event",
                    new XAttribute("type", evento.Type),
                    new XAttribute("start", evento.Start.ToString("o")),
                    new XAttribute("end", evento.End.ToString("o")),
                    new XAttribute("duration", (long)(evento.End - evento.Start).TotalMilliseconds));
                foreach (string result in evento.Results)
                {
                    elemento.Add(new XElement("Result", result));
                }
                raiz.Add(elemento);
            }
            return raiz.ToString();
        }

        /// <summary>
        /// The system proxy for a request to host. The system proxy is one object for the whole
        /// process: a call that goes through it gets a proxy of its own, so that it keeps its own
        /// login.
        /// </summary>
        internal static IWebProxy GetProxyOfCall(string host)
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            Uri uri = new Uri(host);
            // A bypassed host gets the process-wide system proxy itself. A host that is not an
            // absolute URI makes new Uri throw.
            if (!proxy.IsBypassed(uri))
            {
                proxy = new WebProxy(proxy.GetProxy(uri));
            }
            return proxy;
        }

        /// <summary>
        /// A StringWriter reports UTF-16, so the XML declaration says utf-16 whatever encoding
        /// later stores the text.
        /// </summary>
        public string SerializeObject(object o, Type t)
        {
            XmlSerializer serializer = new XmlSerializer(t);
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, o);
                return writer.ToString();
            }
        }
    }
}
