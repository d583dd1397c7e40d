/*
 * xUnit tests that pin down the common helpers through their public calls: encryption, table
 * conversion, dates, JSON writing, numbers, hashes, comparers, exceptions, MyThreadPool and
 * Logger. JSON output is parsed back with Newtonsoft's JObject rather than compared as text. A log
 * test finds the file a call wrote by comparing the folder's file list before and after the call,
 * and DownloaderTests uses the same helper. Waits on threads time out after 20 seconds, so a hang
 * fails the test instead of stalling the run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FentaZa.Common;
using FentaZa.Common.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FentaZa.Tests
{
    public class CommonTests
    {
        [Fact]
        public void AesEncryptsTextAndFiles()
        {
            // Mixed Chinese and ASCII text must come back from DecodeString unchanged, which shows
            // the cipher keeps non-ASCII characters.
            string cipher = AESHelper.EncodeString("淘宝 data", "secret");
            Assert.NotEqual("淘宝 data", cipher);
            Assert.Equal("淘宝 data", AESHelper.DecodeString(cipher, "secret"));

            // GetTempFileName creates both files, so DecodeFile has to overwrite an existing
            // target. The source holds bytes from Encrypt, which shows the byte and file calls
            // share one format.
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllBytes(source, AESHelper.Encrypt(Encoding.UTF8.GetBytes("file text"), "secret"));
            Assert.True(AESHelper.DecodeFile(source, target, "secret"));
            Assert.Equal("file text", File.ReadAllText(target));
        }

        [Fact]
        public void AesKeyIsPaddedOrCutTo32AndBadInputFails()
        {
            // An empty key counts as a missing key and throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => AESHelper.EncodeString("x", ""));
            // A one-letter key gives the same cipher as that letter padded with '0' to 32
            // characters, so short keys are right-padded. The equality also requires the same text
            // and key to give identical output on both calls.
            Assert.Equal(AESHelper.EncodeString("x", "k".PadRight(32, '0')), AESHelper.EncodeString("x", "k"));
            // A key longer than 32 characters is cut to its first 32, so the tail after them
            // changes nothing.
            Assert.Equal(AESHelper.EncodeString("x", new string('a', 32)), AESHelper.EncodeString("x", new string('a', 32) + "tail"));

            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            // Three bytes are not a valid cipher, and a missing source cannot be read; in both
            // cases DecodeFile returns false instead of throwing.
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
            Assert.False(AESHelper.DecodeFile(source, target, "secret"));
            Assert.False(AESHelper.DecodeFile(source + ".missing", target, "secret"));
        }

        public class Row
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public decimal? Price { get; set; }
        }

        [Fact]
        public void ListAndDataTableConvertBothWays()
        {
            var list = new List<Row> { new Row { Id = 1, Name = "a", Price = 2.5m }, new Row { Id = 2 } };
            DataTable table = DataConvertor.ConvertTo<Row>(list);
            Assert.Equal("Row", table.TableName);
            // DataTable columns cannot be Nullable<T>, so Price takes the underlying decimal type
            // and the second row's null Price becomes DBNull.
            Assert.Equal(typeof(decimal), table.Columns["Price"].DataType);
            Assert.Equal(DBNull.Value, table.Rows[1]["Price"]);

            // A column with no matching property is ignored on the way back, and DBNull turns back
            // into null for both the string and the nullable decimal.
            table.Columns.Add("NotAProperty");
            IList<Row> back = DataConvertor.ConvertTo<Row>(table);
            Assert.Equal(new[] { 1, 2 }, back.Select(r => r.Id));
            Assert.Equal("a", back[0].Name);
            Assert.Equal(2.5m, back[0].Price);
            Assert.Null(back[1].Name);
            Assert.Null(back[1].Price);

            // A null table gives a null list, and CreateItem on a null row gives null, rather than
            // throwing.
            Assert.Null(DataConvertor.ConvertTo<Row>((DataTable)null));
            Assert.Null(DataConvertor.CreateItem<Row>(null));
        }

        [Fact]
        public void DateRangesAndTimestamps()
        {
            // A time with milliseconds checks that the day and month bounds reset or fill every
            // smaller field. The test's month is a leap-year February, so its maximum falls on the
            // 29th at 23:59:59.999.
            var dt = new DateTime(2012, 2, 14, 13, 5, 9, 123);
            Assert.Equal(new DateTime(2012, 2, 1), DateTimeHelper.GetMinValueOfMonth(dt));
            Assert.Equal(new DateTime(2012, 2, 29, 23, 59, 59, 999), DateTimeHelper.GetMaxValueOfMonth(dt));
            Assert.Equal(new DateTime(2012, 2, 14), DateTimeHelper.GetMinValueOfDay(dt));
            Assert.Equal(new DateTime(2012, 2, 14, 23, 59, 59, 999), DateTimeHelper.GetMaxValueOfDay(dt));

            double seconds = dt.ToUnixTimeStamp();
            // The Unix epoch converted to local time gives 0, so ToUnixTimeStamp reads its input
            // as local time.
            Assert.Equal(0, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime().ToUnixTimeStamp());
            Assert.Equal(86400, dt.AddDays(1).ToUnixTimeStamp() - seconds);
            Assert.Equal(seconds * 1000, DateTimeHelper.ToTimeStampMilliseconds(dt), 3);
            // Converting back from seconds or from milliseconds must restore the 123 ms as well,
            // so neither direction drops the fractional part.
            Assert.Equal(dt, DateTimeHelper.GetDateTimeFromUnixTimeStamp(seconds));
            Assert.Equal(dt, DateTimeHelper.GetDateTimeFromMilliseconds(seconds * 1000));

            // GetDtStr(n) gives a from..to range in yyyy-MM-dd that starts n days back and ends
            // yesterday; with 0, both ends are yesterday, not today.
            string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            Assert.Equal(DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd") + ".." + yesterday, DateTimeHelper.GetDtStr(7));
            Assert.Equal(DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd") + ".." + yesterday, DateTimeHelper.GetDtStr(30));
            Assert.Equal(yesterday + ".." + yesterday, DateTimeHelper.GetDtStr(0));
        }

        [Fact]
        public void ImageSizeChangeCanBeVetoed()
        {
            // The handler vetoes only a change to Large by setting Cancel. Cancel starts out
            // false, and the handler leaves CurrentValue unchanged.
            EventHandler<ImageSizeChangingEventArgs> changing = (s, e) => e.Cancel = e.NewValue == ImageSize.Large;
            var args = new ImageSizeChangingEventArgs(ImageSize.Small, ImageSize.Large);
            Assert.False(args.Cancel);
            changing(this, args);
            Assert.True(args.Cancel);
            Assert.Equal(ImageSize.Small, args.CurrentValue);
        }

        [Fact]
        public void JsonObjectWritesTextThatAParserReadsBack()
        {
            const string tricky = "say \"hi\" \\ \r\n\t\u0001 淘宝";
            var inner = new JsonObject();
            inner.Add("n", 1.5);
            var json = new JsonObject();
            json.Add("s", tricky);
            // A null string reads back as an empty string, while JsonNull.Value becomes JSON null;
            // the quote in the member name checks that names are escaped too.
            json.Add("empty", (string)null);
            json.Add("yes", true);
            json.Add("no", false);
            json.Add("i", 42);
            json.Add("d", -0.25);
            json.Add("inner", inner);
            json.Add("na\"me", JsonNull.Value);

            var text = new StringWriter();
            json.Write(new JsonWriter(text));
            // Parsing the output with JObject proves it is valid JSON, not just a match for one
            // expected text.
            JObject parsed = JObject.Parse(text.ToString());

            Assert.Equal(tricky, (string)parsed["s"]);
            Assert.Equal("", (string)parsed["empty"]);
            Assert.True((bool)parsed["yes"]);
            Assert.False((bool)parsed["no"]);
            Assert.Equal(42, (int)parsed["i"]);
            Assert.Equal(-0.25, (double)parsed["d"]);
            Assert.Equal(1.5, (double)parsed["inner"]["n"]);
            Assert.Equal(JTokenType.Null, parsed["na\"me"].Type);
            Assert.Equal(JsonTypeCode.Object, json.JsonTypeCode);
        }

        [Fact]
        public void JsonNumberRejectsNaNAndComparesByValue()
        {
            // The constructor rejects NaN and both infinities, because JSON has no literal for
            // them.
            Assert.Throws<ArgumentOutOfRangeException>(() => new JsonNumber(double.NaN));
            Assert.Throws<ArgumentOutOfRangeException>(() => new JsonNumber(double.PositiveInfinity));
            Assert.Throws<ArgumentOutOfRangeException>(() => new JsonNumber(double.NegativeInfinity));

            // Implicit conversions from int, double and long give numbers that compare by value,
            // so 3 and 3.0 are equal and have the same hash.
            JsonNumber three = 3, alsoThree = 3.0, four = 4L;
            Assert.True(three == alsoThree);
            Assert.True(three != four);
            Assert.True(three.Equals((object)alsoThree));
            // Equals(object) with a boxed double 3.0 is false, while Equals(double) and
            // Equals(IJsonNumber) compare the value.
            Assert.False(three.Equals((object)3.0));
            Assert.True(three.Equals(3.0));
            Assert.True(three.Equals((IJsonNumber)alsoThree));
            Assert.Equal(three.GetHashCode(), alsoThree.GetHashCode());
            Assert.True(three.CompareTo(four) < 0);
            Assert.Equal(-1, three.CompareTo((JsonNumber)null));
            Assert.Equal(0, three.CompareTo(3.0));
            Assert.Equal(JsonTypeCode.Number, three.JsonTypeCode);

            // Explicit casts truncate toward zero: 3.9 becomes 3 and -3.9 becomes -3. Casting a
            // null JsonNumber to double throws.
            Assert.Equal(3, (int)new JsonNumber(3.9));
            Assert.Equal(-3, (long)new JsonNumber(-3.9));
            Assert.Throws<ArgumentNullException>(() => (double)(JsonNumber)null);
            JsonNumber fromNull = JsonNull.Value;
            Assert.True(fromNull == null);

            // Under de-DE the decimal separator is a comma, yet 1.5 must be written with a point,
            // so number text does not follow the thread's culture. The finally block restores the
            // culture for later tests on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var text = new StringWriter();
                new JsonNumber(1.5).Write(new JsonWriter(text));
                Assert.Equal("1.5", text.ToString());

                // Each value must parse back to the same double, so the writer has to give enough
                // digits for a sum with a rounding error, a 16-digit integer and MaxValue.
                foreach (double value in new[] { 0.1 + 0.2, 1234567890123456, JsonNumber.MaxValue })
                {
                    text = new StringWriter();
                    new JsonNumber(value).Write(new JsonWriter(text));
                    Assert.Equal(value, JToken.Parse(text.ToString()).Value<double>());
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NumericRangesAndParsing()
        {
            // GetInt clamps into the range: 1 rises to the lower bound 5, 11 drops to the upper
            // bound 10, and 7 stays as it is.
            Assert.Equal(5, NumericHelper.GetInt(1, 5, 10));
            Assert.Equal(10, NumericHelper.GetInt(11, 5, 10));
            Assert.Equal(7, NumericHelper.GetInt(7, 5, 10));
            Assert.Equal(12, NumericHelper.TryGetInt32("12", 9));
            Assert.Equal(9, NumericHelper.TryGetInt32("x", 9));
            Assert.Equal(9, NumericHelper.TryGetInt32(null, 9));
            // The decimal text is built with the current culture, so parsing follows that culture
            // too; text that is not a number gives 0.
            Assert.Equal(1.5m, NumericHelper.TryGetDecimal(1.5m.ToString()));
            Assert.Equal(0m, NumericHelper.TryGetDecimal("abc"));
            double random = NumericHelper.GetRandomDouble();
            Assert.True(random >= 0 && random < 1);
        }

        [Fact]
        public void PriceRulesChangeTheBaseNumber()
        {
            // With base 10 and number 20: Equal gives 20 and Add gives 30. PercentageAdd gives 10
            // × (1 + 20/100) = 12 and Subtract gives -10. PercentageSubtract gives 10 × (1 −
            // 20/100) = 8, and the undefined rule 0 leaves 10.
            Assert.Equal(20m, NumericHelper.Calculate(10m, NumericCalculateRule.Equal, 20m));
            Assert.Equal(30m, NumericHelper.Calculate(10m, NumericCalculateRule.Add, 20m));
            Assert.Equal(12m, NumericHelper.Calculate(10m, NumericCalculateRule.PercentageAdd, 20m));
            Assert.Equal(-10m, NumericHelper.Calculate(10m, NumericCalculateRule.Subtract, 20m));
            Assert.Equal(8m, NumericHelper.Calculate(10m, NumericCalculateRule.PercentageSubtract, 20m));
            Assert.Equal(10m, NumericHelper.Calculate(10m, (NumericCalculateRule)0, 20m));
        }

        [Fact]
        public void HashesGiveLowercaseHex()
        {
            // Results are lowercase hex, 32 characters for Md5 and 40 for SHA1; Md516 is the 16
            // characters of the Md5 text starting at index 8.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hash.Md5("abc"));
            Assert.Equal("3cd24fb0d6963f7d", Hash.Md516("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hash.SHA1("abc"));
        }

        [Fact]
        public void StringsSortAsNumbersAndDates()
        {
            // CompareAsInt32 orders by numeric value, so 100 follows 10 and -5 comes before both,
            // while text that is not a number sorts before every number.
            var ints = new List<string> { "10", "-5", "x", "100" };
            ints.Sort(StringComparer2.CompareAsInt32);
            Assert.Equal(new[] { "x", "-5", "10", "100" }, ints);

            // Int64 parsing handles values beyond Int32's range; compared as text, the 9... value
            // would sort after the 10... value.
            Assert.True(StringComparer2.CompareAsInt64("9000000000", "10000000000") < 0);
            Assert.True(StringComparer2.CompareAsInt64("x", "-5") < 0);
            Assert.True(StringComparer2.CompareAsDecimal(1.25m.ToString(), 1.5m.ToString()) < 0);
            Assert.True(StringComparer2.CompareAsDecimal("-5", "x") > 0);
            Assert.True(StringComparer2.CompareAsDateTime("2014-03-02", "2014-03-01") > 0);
            Assert.True(StringComparer2.CompareAsDateTime("not a date", "2014-03-01") < 0);
            Assert.True(StringComparer2.CompareAsString("a", "b") < 0);
        }

        [Fact]
        public void ExceptionCarriesUrlContextsAndInnerStack()
        {
            Exception inner;
            try
            {
                // The exception is thrown and caught so that it carries a real stack trace to
                // compare against.
                throw new InvalidOperationException("inner fail");
            }
            catch (Exception ex)
            {
                inner = ex;
            }

            // The message holds both the URL and the inner message, the contexts keep their order,
            // and StackTrace comes from the inner exception.
            var withContext = new WithContextException("http://shop.example/a", inner, "first", "second");
            Assert.Equal("http://shop.example/a", withContext.Url);
            Assert.Contains("http://shop.example/a", withContext.Message);
            Assert.Contains("inner fail", withContext.Message);
            Assert.Same(inner, withContext.InnerException);
            Assert.Equal(new[] { "first", "second" }, withContext.Contexts.Cast<string>());
            Assert.Equal(inner.StackTrace, withContext.StackTrace);
            // A null contexts array gives an empty Contexts list rather than null.
            Assert.Empty(new WithContextException("u", inner, null).Contexts);
        }

        [Fact]
        public void ThreadPoolRunsEveryWorkThenRaisesWorkFinished()
        {
            // Work added before Start waits in the queue and counts in WorkCount; after all ten
            // finish, WorkCount is 0 and Finished is 10.
            var pool = new MyThreadPool(3);
            var finished = new ManualResetEvent(false);
            int sum = 0;
            for (int i = 1; i <= 10; i++)
                pool.AddWork(state => Interlocked.Add(ref sum, (int)state), i);
            pool.WorkFinished += (s, e) => finished.Set();
            Assert.Equal(10, pool.WorkCount);
            pool.Start();

            Assert.True(finished.WaitOne(20000));
            Assert.Equal(55, sum);
            Assert.Equal(10, pool.Finished);
            Assert.Equal(0, pool.WorkCount);
        }

        [Fact]
        public void SuspendedThreadPoolStartsNoFurtherWorkUntilResumed()
        {
            var pool = new MyThreadPool(1);
            var firstStarted = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);
            var secondStarted = new ManualResetEvent(false);
            var finished = new ManualResetEvent(false);
            pool.AddWork(state => { firstStarted.Set(); release.WaitOne(20000); }, null);
            pool.AddWork(state => secondStarted.Set(), null);
            pool.WorkFinished += (s, e) => finished.Set();
            pool.Start();

            Assert.True(firstStarted.WaitOne(20000));
            // Suspend lets the running work finish, so Finished reaches 1, but starts nothing new:
            // the second work stays unstarted for 300 ms and still counts in WorkCount.
            pool.Suspend();
            release.Set();
            Assert.True(SpinWait.SpinUntil(() => pool.Finished >= 1, 20000));
            Assert.False(secondStarted.WaitOne(300));
            Assert.Equal(1, pool.WorkCount);

            pool.Resume();
            Assert.True(secondStarted.WaitOne(20000));
            Assert.True(finished.WaitOne(20000));
            Assert.Equal(0, pool.WorkCount);
        }

        [Fact]
        public void ThreadPoolAbortEndsRunningWork()
        {
            var pool = new MyThreadPool(1);
            var started = new ManualResetEvent(false);
            var aborted = new ManualResetEvent(false);
            // The work sleeps forever and catches ThreadAbortException, so only Abort can end it.
            pool.AddWork(state =>
            {
                started.Set();
                try
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                catch (ThreadAbortException)
                {
                    aborted.Set();
                }
            }, null);
            pool.Start();
            Assert.True(started.WaitOne(20000));
            // Suspend and Resume in between must not keep Abort from ending the running work, and
            // aborted work is not counted in Finished.
            pool.Suspend();
            pool.Resume();
            pool.Abort();

            Assert.True(aborted.WaitOne(20000));
            Assert.Equal(0, pool.Finished);
        }

        [Fact]
        public void LoggerWritesFilesUnderTheApplicationBaseDirectory()
        {
            // Each Logger call creates one new file under the application base directory: in log
            // by default, in a given relative folder, in log/keyword for keywords, or in
            // log/exception for exceptions.
            var pack = new LogPackage();
            pack.Add("line one");
            pack.Add("line two");
            Assert.Equal("line one\r\nline two", ReadNewLog("log", () => Logger.LogMessagePackage(pack)));
            // A null package still creates a file, and that file is empty.
            Assert.Equal("", ReadNewLog("log", () => Logger.LogMessagePackage(null)));
            Assert.Equal("plain", ReadNewLog("log", () => Logger.LogMessage("plain")));
            Assert.Equal("mine", ReadNewLog("log/mine", () => Logger.LogMessage("mine", "log\\mine")));
            Assert.Equal("word", ReadNewLog("log/keyword", () => Logger.LogKeyword("word")));

            // The exception log holds the whole chain: the outer type name, the inner type with
            // its message, and the contexts.
            string error = ReadNewLog("log/exception", () => Logger.LogException(new WithContextException("http://shop.example/", new TimeoutException("slow"), "Referer: x")));
            Assert.Contains("FentaZa.Common.WithContextException", error);
            Assert.Contains("System.TimeoutException: slow", error);
            Assert.Contains("Referer: x", error);

            // LogMessageAppend writes to the exact path it is given and adds CRLF after each
            // message, so two calls give two lines.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            Logger.LogMessageAppend("a", file);
            Logger.LogMessageAppend("b", file);
            Assert.Equal("a\r\nb\r\n", File.ReadAllText(file));
        }

        /// <summary>
        /// Runs the write and returns the text of the one log file it made in the folder.
        /// </summary>
        public static string ReadNewLog(string folder, Action write)
        {
            // Assert.Single fails when the write made no file or more than one; the file is read
            // in the system's default code page.
            string[] files = NewLogs(folder, write);
            Assert.Single(files);
            return File.ReadAllText(files[0], Encoding.Default);
        }

        public static string[] NewLogs(string folder, Action write)
        {
            // The folder is created first so the snapshot works on a first run; files that existed
            // before the write are subtracted, leaving only the new ones.
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            Directory.CreateDirectory(dir);
            string[] before = Directory.GetFiles(dir);
            write();
            return Directory.GetFiles(dir).Except(before).ToArray();
        }
    }
}
