/*
 * Gathers small shared helpers: a string-keyed JSON object that writes itself through an
 * IJsonWriter, a holder for HTTP header text, hash-to-hex helpers, string comparers that parse
 * before comparing, a file logger, an exception that carries a URL and context strings, and a
 * fixed-size worker pool. The logger writes each entry to a new, uniquely named file under the
 * application base directory, and LogException first turns exceptions into text through
 * CommonHelper. In the pool, AddWork queues tasks and Start creates the workers and a polling
 * timer and then releases them. Workers take tasks in the order they were added until none are
 * left, and the timer raises WorkFinished once no worker is alive.
 */
#pragma warning disable 1591

namespace FentaZa.Common.Json
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// This class encodes and decodes JSON objects.
    /// </summary>
    [Serializable]
    public class JsonObject : Dictionary<string, IJsonType>, IJsonObject
    {
        /// <summary>
        /// Used when deserializing; the base dictionary reads its entries back from the
        /// serialization info.
        /// </summary>
        protected JsonObject(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// The ordinal comparer makes keys case-sensitive and culture-independent, so "Id" and "id"
        /// are two separate members.
        /// </summary>
        public JsonObject() : base(StringComparer.Ordinal) {}

        /// <summary>
        /// Emits the begin marker, then each key name followed by its value writing itself, so
        /// nested objects recurse, then the end marker. Members come out in dictionary enumeration
        /// order. A null writer throws before anything is written.
        /// </summary>
        public void Write(IJsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteBeginObject();

            foreach (var item in this)
            {
                writer.WriteName(item.Key);
                item.Value.Write(writer);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Null and empty strings both map to the shared JsonString.Empty, so they serialize the
        /// same. As with every overload here, a duplicate key makes the base Add throw
        /// ArgumentException.
        /// </summary>
        public void Add(string key, string item)
        {
            if (string.IsNullOrEmpty(item))
                base.Add(key, JsonString.Empty);
            else
                base.Add(key, new JsonString(item));
        }
        public void Add(string key, bool item)
        {
            // The value comes from JsonBoolean.Get instead of a new instance for each call.
            base.Add(key, JsonBoolean.Get(item));
        }
        /// <summary>
        /// Each numeric overload wraps the value in a JsonNumber. The overload is chosen by the
        /// argument's static type, so Add("n", (byte)5) lands here.
        /// </summary>
        public void Add(string key, Byte item)
        {
            base.Add(key, new JsonNumber(item));
        }
        /// <summary>
        /// Signed bytes are outside the CLS, hence the attribute.
        /// </summary>
        [CLSCompliant(false)]
        public void Add(string key, SByte item)
        {
            base.Add(key, new JsonNumber(item));
        }
        public void Add(string key, Int16 item)
        {
            base.Add(key, new JsonNumber(item));
        }
        [CLSCompliant(false)]
        public void Add(string key, UInt16 item)
        {
            base.Add(key, new JsonNumber(item));
        }
        [CLSCompliant(false)]
        public void Add(string key, Int32 item)
        {
            base.Add(key, new JsonNumber(item));
        }
        [CLSCompliant(false)]
        public void Add(string key, UInt32 item)
        {
            base.Add(key, new JsonNumber(item));
        }
        public void Add(string key, Int64 item)
        {
            base.Add(key, new JsonNumber(item));
        }
        [CLSCompliant(false)]
        public void Add(string key, UInt64 item)
        {
            base.Add(key, new JsonNumber(item));
        }
        public void Add(string key, double item)
        {
            base.Add(key, new JsonNumber(item));
        }

        #region IJsonType members 
        /// <summary>
        /// Lets callers tell this value from other IJsonType kinds by code instead of by type
        /// checks.
        /// </summary>
        public JsonTypeCode JsonTypeCode 
        { 
            get { return JsonTypeCode.Object; }
        }
        /// <summary>
        /// Converting a JsonNull always gives a null reference, so assigning JsonNull to a
        /// JsonObject variable leaves it null.
        /// </summary>
        public static implicit operator JsonObject(JsonNull value)
        {
            return null;
        }
        #endregion
    }
}

namespace FentaZa.Common
{
    using System;
    using System.Text;

    /// <summary>
    /// Holds three header strings as given, with no parsing or checking.
    /// </summary>
    public class HttpHeader
    {
        private string _connection;
        /// <summary>
        /// 联接状态
        /// </summary>
        public string Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        private string _requestHeader;
        /// <summary>
        /// 表头，请求的HEADER
        /// </summary>
        public string RequestHeader
        {
            get { return _requestHeader; }
            set { _requestHeader = value; }
        }
        /// <summary>
        /// 应答的HEADER
        /// </summary>
        private string _responseHeader;

        public string ResponseHeader
        {
            get { return _responseHeader; }
            set { _responseHeader = value; }
        }

    }
}

namespace FentaZa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;
    using System.IO;

    public class Hash
    {
        /// <summary>
        /// Hashes the bytes from Encoding.Default, whose code page depends on the runtime and
        /// machine. For non-ASCII input the digits can therefore differ from Md5, which uses UTF-8.
        /// </summary>
        public static string Md516(string str)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Starting at byte 4 and taking 8 bytes keeps the middle half of the 16-byte hash.
            // This gives "xx-xx-..." of 23 characters, which shrinks to 16 hex digits once the
            // dashes are removed.
            string sa = System.BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(str)), 4, 8);

            sa = sa.Replace("-", ""); //通过去掉"-"来压缩字符串减少长度

            return sa.ToLower();
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Md5(string str)
        {
            // Builds 32 lowercase hex characters, two per hash byte through the "x2" format.
            string hex = "";

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            for (int i = 0; i < hash.Length; i++)
            {
                hex = hex + hash[i].ToString("x2");
            }
            return hex;
        }


        /// <summary>
        /// The 20-byte SHA-1 hash of the UTF-8 bytes becomes 40 lowercase hex characters once the
        /// dashes are removed.
        /// </summary>
        public static string SHA1(string str)
        {
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            byte[] bSHA1_In = Encoding.UTF8.GetBytes(str);
            byte[] bSHA1_Out = sha1.ComputeHash(bSHA1_In);
            string strSHA1_Out = BitConverter.ToString(bSHA1_Out);
            return strSHA1_Out.Replace("-", "").ToLower();
        }
    }
}

namespace FentaZa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// 对字符串变量以特定方法进行比较的比较类。
    /// 主要用于对List中的字符串进行Sort
    /// </summary>
    public class StringComparer2
    {
        #region 转换为特定数据类型后进行比较

        /// <summary>
        /// TryParse sets the out value to 0 on failure, hence the explicit reset. Null or
        /// unparseable strings become int.MinValue, so they sort before every valid number and tie
        /// with each other and with "-2147483648". Example: "10" vs "9" compares 10 with 9 and
        /// gives a positive result, where an ordinal string comparison would put "10" first.
        /// </summary>
        public static int CompareAsInt32(string x, string y)
        {
            int ix = int.MinValue;
            int iy = int.MinValue;

            if (!int.TryParse(x, out ix)) ix = int.MinValue;
            if (!int.TryParse(y, out iy)) iy = int.MinValue;

            return ix.CompareTo(iy);
        }
        /// <summary>
        /// Same rule as CompareAsInt32, but over the long range, with long.MinValue for bad input.
        /// </summary>
        public static int CompareAsInt64(string x, string y)
        {
            long ix = long.MinValue;
            long iy = long.MinValue;

            if (!long.TryParse(x, out ix)) ix = long.MinValue;
            if (!long.TryParse(y, out iy)) iy = long.MinValue;

            return ix.CompareTo(iy);
        }
        /// <summary>
        /// Parsing uses the current culture, so whether "1,5" or "1.5" parses depends on the
        /// machine's settings. Failures sort first as decimal.MinValue.
        /// </summary>
        public static int CompareAsDecimal(string x, string y)
        {
            decimal ix = decimal.MinValue;
            decimal iy = decimal.MinValue;

            if (!decimal.TryParse(x, out ix)) ix = decimal.MinValue;
            if (!decimal.TryParse(y, out iy)) iy = decimal.MinValue;

            return ix.CompareTo(iy);
        }
        /// <summary>
        /// A failed DateTime.TryParse leaves DateTime.MinValue, so bad input sorts first without a
        /// reset.
        /// </summary>
        public static int CompareAsDateTime(string x, string y)
        {
            DateTime ix = DateTime.MinValue;
            DateTime iy = DateTime.MinValue;

            DateTime.TryParse(x, out ix);
            DateTime.TryParse(y, out iy);

            return ix.CompareTo(iy);
        }
        /// <summary>
        /// Culture-sensitive comparison. A null x throws, while a null y makes any non-null x
        /// compare greater.
        /// </summary>
        public static int CompareAsString(string x, string y)
        {
            return x.CompareTo(y);
        }

        #endregion
    }
}

namespace FentaZa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;

    /// <summary>
    /// 日志记录器
    /// </summary>
    public class Logger
    {
        #region 日志记录

        /// <summary>
        /// Every call creates a separate file under the "log" folder; it never appends to an
        /// earlier one.
        /// </summary>
        public static void LogMessage(string text)
        {
            string file = NewLogFilename("log");

            // The name from NewLogFilename did not exist a moment earlier, so Create makes a fresh
            // file, and FileShare.None keeps it exclusive while writing.
            using (FileStream fs = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                {
                    sw.Write(text);
                    sw.Close();
                }

                fs.Close();
            }
        }
        /// <summary>
        /// 追加内容到文件
        /// </summary>
        /// <param name="text"></param>
        public static void LogMessageAppend(string text, string file)
        {
            // The path is used as given, so a relative path resolves against the current
            // directory, not the base directory. Append creates the file if missing but not its
            // folder, since this method does not go through NewLogFilename. Each call adds the
            // text plus CRLF.
            using (FileStream fs = File.Open(file, FileMode.Append, FileAccess.Write, FileShare.None))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                {
                    sw.Write(text);
                    sw.Write("\r\n");
                    sw.Close();
                }

                fs.Close();
            }
        }
        /// <summary>
        /// Same as LogMessage(text), but the folder is chosen by the caller and taken relative to
        /// the base directory.
        /// </summary>
        public static void LogMessage(string text, string folder)
        {
            string file = NewLogFilename(folder);

            using (FileStream fs = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                {
                    sw.Write(text);
                    sw.Close();
                }

                fs.Close();
            }
        }

        public static void LogMessagePackage(LogPackage pack)
        {
            string text = "";
            // A null package still produces a log file, an empty one.
            if (pack != null)
                text = pack.ToString();

            LogMessage(text);
        }

        #endregion

        #region 异常记录

        public static void LogException(Exception ex)
        {
            // Both exception overloads format through CommonHelper and hand the text to
            // LogException(string). The WithContextException overload is picked only when the
            // argument's static type is that class.
            string text = CommonHelper.GetExceptionMessage(ex);

            LogException(text);
        }
        public static void LogException(WithContextException ex)
        {
            string text = CommonHelper.GetExceptionMessage(ex);

            LogException(text);
        }
        public static void LogException(string text)
        {
            // Backslashes in the folder are changed to the platform separator inside
            // NewLogFilename.
            string file = NewLogFilename("log\\exception");

            using (FileStream fs = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                {
                    sw.Write(text);
                    sw.Close();
                }

                fs.Close();
            }
        }

        #endregion

        #region 替换记录器

        public static void LogKeyword(string text)
        {
            // Writes keyword entries into their own folder, one new file per call.
            string file = NewLogFilename("log\\keyword");

            using (FileStream fs = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                {
                    sw.Write(text);
                    sw.Close();
                }

                fs.Close();
            }
        }

        #endregion

        #region 私有方法

        private static string NewLogFilename(string folder)
        {
            // Forms "<base>/<folder>/<timestamp>_<guid>.log". Commas stand in the time because
            // colons are not allowed in Windows file names. The backslash replacement applies only
            // to this relative part, before it is combined with the base directory.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("{0}\\{1}_{2}.log", 
                folder,
                DateTime.Now.ToString("yyyy-MM-dd HH,mm,ss"), 
                Guid.NewGuid().ToString()
            ).Replace('\\', Path.DirectorySeparatorChar));

            FileInfo fi = new FileInfo(file);
            // Creates the whole folder chain on first use.
            if (!fi.Directory.Exists)
                fi.Directory.Create();

            // A name clash only happens if the GUID repeats; the recursive call draws a new GUID.
            if (fi.Exists)
                return NewLogFilename(folder);
            else
                return file;
        }

        #endregion
    }
}

namespace FentaZa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Collections.Specialized;
    using System.Runtime.Serialization;

    /// <summary>
    /// 150327 用来包含上下文信息的异常处理类型
    /// 可以放入url参数，日志将会自动记录url，方便bug的定位。
    /// </summary>
    public class WithContextException : Exception
    {
        /// <summary>
        /// Set only by the constructor and read-only afterwards.
        /// </summary>
        private string _url;
        /// <summary>
        /// 情景
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        private StringCollection _contexts;
        /// <summary>
        /// 上下文件
        /// </summary>
        public StringCollection Contexts
        {
            get { return _contexts; }
        }

        /// <summary>
        /// ex must not be null, because its Message is read while the base message is built. A null
        /// contexts array leaves an empty collection, and null entries are stored as they are.
        /// </summary>
        public WithContextException(string url, Exception ex, params string[] contexts)
            : base(string.Format("Url：{0}\r\nInnerMessage：{1}", url, ex.Message), ex)
        {
            this._url = url;
            this._contexts = new StringCollection();

            if (contexts != null)
            {
                foreach (var item in contexts)
                {
                    this._contexts.Add(item);
                }
            }
        }

        /// <summary>
        /// 150327 修改为内部异常的调用堆栈，方便查看。这样通常就不会遗漏执行错误步骤的堆栈
        /// </summary>
        public override string StackTrace
        {
            get
            {
                // Because the constructor requires an inner exception, this trace shows where the
                // wrapped failure happened rather than where the wrapper was thrown.
                return this.InnerException.StackTrace;
            }
        }
    }
}

namespace FentaZa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Timers;

    //150802 c#多线程高效实现关闭清除线程队列
    /// <summary>
    /// 提供自定义的线程池，支持挂起，恢复，和终止线程。
    /// </summary>
    public class MyThreadPool
    {
        private int _threadCount = 0;
        private int _sleepTime = 0;
        /// <summary>
        /// One manual-reset handle per worker, shared by Suspend and Resume to gate every thread.
        /// </summary>
        private EventWaitHandle[] _ewhs;
        private System.Timers.Timer _timer;
        public event EventHandler WorkFinished;

        List<Thread> _threads = new List<Thread>();//定义容器l列表记录线程

        /// <summary>
        /// Entries are never removed; _processed is the index of the next one to hand out.
        /// </summary>
        List<KeyValuePair<WaitCallback, object>> _tasks = new List<KeyValuePair<WaitCallback, object>>();

        /// <summary>
        /// 剩余的工作数目
        /// </summary>
        public int WorkCount
        {
            // Read without the lock. Tasks being run count as taken, so with 5 added, 3 taken and
            // 2 done, WorkCount is 2 and Finished is 2.
            get { return _tasks.Count - _processed; }
        }

        int _processed = 0;

        /// <summary>
        /// Incremented only after a callback returns normally, so a callback that throws is not
        /// counted.
        /// </summary>
        int _finished = 0;
        /// <summary>
        /// 已完成的工作量
        /// </summary>
        public int Finished
        {
            get { return _finished; }
        }

        public MyThreadPool(int threadCount)
        {
            this._threadCount = threadCount;
        }

        /// <summary>
        /// sleepTime is a pause in milliseconds after each task; 0 means no pause.
        /// </summary>
        public MyThreadPool(int threadCount, int sleepTime)
        {
            this._threadCount = threadCount;
            this._sleepTime = sleepTime;
        }

        /// <summary>
        /// 添加工作
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        public void AddWork(WaitCallback callback, object state)
        {
            KeyValuePair<WaitCallback, object> task = new KeyValuePair<WaitCallback, object>(callback, state);
            // Uses the same lock as the workers, so tasks can be added while the pool runs. A task
            // added after every worker has exited is never taken.
            lock (this)
                this._tasks.Add(task);
        }

        /// <summary>
        /// 启动线程池
        /// </summary>
        public void Start()
        {
            // Suspend, Resume and Abort use the handles and timer created here, so they must be
            // called after Start.
            this._ewhs = new EventWaitHandle[this._threadCount];
            for (int i = 0; i < this._threadCount; i++)
            {
                // Starts unsignaled, so each new thread blocks at WaitOne until Resume at the end
                // of Start.
                EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset);
                this._ewhs[i] = ewh;

                Thread thread = new Thread(new ParameterizedThreadStart(Proc));
                this._threads.Add(thread);
               
                thread.Start(ewh);

            }

            // Polls every 500 ms for the moment when no worker is alive.
            _timer = new System.Timers.Timer(500);
            _timer.Elapsed += _timer_Elapsed;
            this._timer.AutoReset = true;
            this._timer.Enabled = true;

            Resume();
        }
        
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A single live thread ends this tick early.
            foreach (Thread thread in this._threads)
            {
                if (thread.IsAlive)
                    return;
            }
            // Disabling first makes WorkFinished fire once. The handler runs on the timer's
            // thread-pool thread.
            this._timer.Enabled = false;
            
            if (WorkFinished != null)
                WorkFinished(this, new EventArgs());
        }

        private void Proc(object obj)
        {
            EventWaitHandle ewh = (EventWaitHandle)obj;

            // Every worker blocks on its handle before each task; Start always ends with Resume,
            // which sets all handles, so work begins only after every thread and the timer exist.
            // A later Suspend stops each thread before its next task.
            while (true)
            {
                ewh.WaitOne();
                WaitCallback callback = null;
                object state = null;

                // Taking a task and moving _processed forward happen under one lock, so two
                // workers never run the same entry. Tasks stay in _tasks after they run.
                lock (this)
                {
                    if (this._processed < this._tasks.Count)
                    {
                        callback = _tasks[this._processed].Key;
                        state    = _tasks[this._processed].Value;
                        this._processed++;
                    }
                }

                // A null callback means the queue was exhausted. An entry added with a null
                // callback is consumed the same way and also ends this worker.
                if (callback != null)
                {
                    callback(state);
                    Interlocked.Increment(ref this._finished);
                }
                else
                {
                    //线程工作完成，终止自己
                    Thread.CurrentThread.Abort();
                }

                // The pause follows each task, so throughput per worker is at most one task per
                // sleep period plus run time.
                if (this._sleepTime > 0)
                {
                    Thread.Sleep(this._sleepTime);
                }
            }
        }

        /// <summary>
        /// 挂起线程池
        /// </summary>
        public void Suspend()
        {
            foreach (EventWaitHandle item in this._ewhs)
            {
                // Running callbacks finish; each thread then stops at its next WaitOne until
                // Resume.
                item.Reset();
            }
        }

        /// <summary>
        /// 恢复所有线程
        /// </summary>
        public void Resume()
        {
            foreach (EventWaitHandle item in this._ewhs)
            {
                item.Set();
            }
        }

        /// <summary>
        /// 终止所有线程
        /// </summary>
        public void Abort()
        {
            // Stopping the timer first keeps later ticks from raising WorkFinished for threads
            // ended here.
            _timer.Enabled = false;
           
            foreach (Thread thread in this._threads)
            {
                if( thread != null &&  thread.IsAlive )
                    thread.Abort();
            }
        }
    }
}
