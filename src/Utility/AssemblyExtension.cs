using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    public static class AssemblyExtension
    {
        /// <summary>
        /// Gets value to determine the process is in the x64 or not.
        /// </summary>
        public static bool Is64BitProcess => IntPtr.Size == 8;

        /// <summary>
        /// Get full path of the relative path(use BaseDirectory to combine path.).
        /// </summary>
        /// <param name="relativepath">
        /// support formation:
        /// //relativepath:
        /// (1)X.dll - combine with base directory.
        /// (2)Folder/x.dll - combine with base directory.
        /// // full path :(it may be input path directly)
        /// (1)c://folder/x.dll
        /// </param>
        /// <param name="fullPath">combination path</param>
        public static bool TryGetFullPath(this string relativepath, out string fullPath)
        {
            bool isValid = true;

            // all paths combine with app domain.
            fullPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, relativepath);

            // validate the file path
            if (!File.Exists(fullPath))
            {
                LoggerHost.Current.Logger.Error("This path is not exist.relative Path:" + relativepath + " , full Path:" + fullPath);
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Get a value of field
        /// </summary>
        /// <typeparam name="T">Target type of result</typeparam>
        /// <param name="targetType">target type</param>
        /// <param name="instance">instance</param>
        /// <param name="fieldName">field name</param>
        /// <param name="value">value</param>
        public static bool TryGetValue<T>(this Type targetType, object instance, string fieldName, out T value)
        {
            if (instance == null)
            {
                LoggerHost.Current.Logger.Error("Fail to get the value of field because the instance is null.");
                 value = default;
                return false;
            }

            // get field
            FieldInfo field = targetType?.GetField(fieldName);
            if (field == null)
            {
                //use property
                PropertyInfo property = targetType?.GetProperty(fieldName);
                if (property == null)
                {
                    LoggerHost.Current.Logger.Error("Find no field/: type:" + targetType.Name + ", field:" + fieldName);
                    value = default;
                    return false;
                }
                else
                {
                    value = (T)property.GetValue(instance);
                    return true;
                }
            }
            else
            {
                value = (T)field.GetValue(instance);
                return true;
            }
        }

        /// <summary>
        /// Conversion of a value to enum HPFI_RESULT.
        /// </summary>
        /// <param name="value">orginal value of integer.</param>
        /// <param name="result">Result of HPFI_RESULT enum.</param>
        public static bool TryGetEnumValue(this object value, out HPFI_RESULT result)
        {
            try
            {
                object targetValue = Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(HPFI_RESULT)));
                result = (HPFI_RESULT)Enum.ToObject(typeof(HPFI_RESULT), targetValue);
                return true;
            }
            catch (Exception ex)
            {
                LoggerHost.Current.Logger.Error($"Fail to converter HPFI_RESULT. orginal value:{value ?? "miss value"}", ex);
            }
            result = HPFI_RESULT.UNKNOWN;
            return false;
        }

        /// <summary>
        /// Verify the method and parameters are match with target type
        /// </summary>
        /// <param name="targetType">target type</param>
        /// <param name="methodName">method name</param>
        /// <param name="paramters">paramters</param>
        public static bool CheckMethod(this Type targetType, string methodName, object[] paramters)
        {
            // Matches on the exact runtime types of the arguments, so a null argument throws and a
            // derived type may not match a base-typed parameter.
            Type[] types = paramters.Select(p => p.GetType()).ToArray();

            return targetType.GetMethod(methodName, types) != null;
        }

        /// <summary>
        /// Try to invoke a specific method.(General)
        /// </summary>
        /// <param name="targetType">target type</param>
        /// <param name="instance">instance</param>
        /// <param name="methodName">method name</param>
        /// <param name="paramters">paramters</param>
        /// <param name="result">Result, it will be null atleast one exception occus during the progress.</param>
        public static bool TryInvoke(this Type targetType, object instance, string methodName, object[] paramters, out object result)
        {
            Type[] types = paramters.Select(p => p.GetType()).ToArray();

            MethodInfo method = targetType.GetMethod(methodName, types);

            if (method == null)
            {
                LoggerHost.Current.Logger.Error("Find no method. type:" + targetType.Name + ", method:" + methodName + ".");
                result = null;
                return false;
            }

            // Exceptions thrown by the invoked method are caught here and logged with the method
            // name.
            try
            {
                result = method.Invoke(instance, paramters);
                return true;
            }
            catch (Exception ex)
            {
                LoggerHost.Current.Logger.Error("Fail to Invoke. type:" + targetType.Name + ",method:" + methodName + ".", ex);
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Parse hexdecimal number
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>Result of integer, -1 if it is mismatch.</returns>
        public static int ParseHexNumber(this string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException();
                }

                if (!Regex.IsMatch(value, "^(0x){1}"))
                {
                    value = "0x" + value;
                }

               return Convert.ToInt32(value, 16);
            }
            catch (Exception ex)
            {
                LoggerHost.Current.Logger.Error("Fail to Parse Number. orginal value:" + (value ?? "miss value"), ex);
            }
            return -1;
        }

        /// <summary>
        /// To perform hexdecimal or decimal of parser.
        /// </summary>
        /// <param name="value">value.</param>
        /// <returns>Result of integer, -1 if it is mismatch.</returns>
        public static int ParseNumber(this string value)
        {
            try
            {
                // hexdecimal
                if (Regex.IsMatch(value, "^(0x){1}[A-Za-z0-9]+"))
                {
                    return Convert.ToInt32(value, 16);
                }

                return int.Parse(value);
            }
            catch (Exception ex)
            {
                LoggerHost.Current.Logger.Error("Fail to Parse Number. orginal value:" + (value ?? "miss value"), ex);
            }
            return -1;
        }        

        /// <summary>
        /// To convert a file to target model object.
        /// </summary>
        /// <typeparam name="T">model type.</typeparam>
        /// <param name="path">source path</param>
        /// <param name="data">reuslt object.null if it throw exception.</param>
        /// <returns>value to determine the transfer result.</returns>
        public static bool TryDeserialize<T>(this string path, out T data)
        {
            try
            {
                // A null, empty or missing path logs and returns false with data set to default.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    using (Stream stream = new FileStream(path,FileMode.Open,FileAccess.Read))
                    {
                        XmlSerializer xmlReader = new XmlSerializer(typeof(T));
                        data = (T)xmlReader.Deserialize(stream);
                        LoggerHost.Current.Logger.Debug("Success to Deserialize " + typeof(T).Name + ", path: " + path + ".");
                        return true;
                    }
                }
                else
                { 
                    LoggerHost.Current.Logger.Error("Fail to Deserialize, path is not exist, path:" + (path ?? "N/A"));
                }
            }
            catch (Exception ex)
            {
                LoggerHost.Current.Logger.Error("Fail to deserialize the raw data of "+typeof(T).Name,ex);
            }
            data = default(T);
            return false;
        }

        /// <summary>
        /// Covert TurnOnControlRawData object to PlatfromPath model object.
        /// </summary>
        /// <param name="rawData">source data.</param>
        /// <returns>target data.</returns>
        public static PlatformPath ToPlatform(this TurnOnControlRawData rawData)
        {
            // A null raw record maps to PlatformPath.Empty.
            return rawData == null ?
                PlatformPath.Empty :
                new PlatformPath("TurnOnControl", rawData.Path64, rawData.Path86);
        }

        /// <summary>
        /// Covert FirmwareRawData object to PlatfromPath model object.
        /// </summary>
        /// <param name="rawData">source data.</param>
        /// <returns>target data.</returns>
        public static PlatformPath ToPlatform(this FirmwareRawData rawData)
        {
            return rawData == null ?
                PlatformPath.Empty :
                new PlatformPath(rawData.DisplayName, rawData.Path64, rawData.Path86);
        }

        /// <summary>
        /// Covert Version object to HPFI_FIRMWARE_VERSION model object.
        /// </summary>
        /// <param name="version">Source data.</param>
        /// <returns>Target data.</returns>
        public static HPFI_FIRMWARE_VERSION ToFWVersion(this Version version)
        {
            return new HPFI_FIRMWARE_VERSION
            {
                major = version.Major,
                minor = version.Minor,
                build = version.Build,
                revision = version.Revision
            };
        }

        /// <summary>
        /// Covert PlatfromPath object to a specific path(based on process is x64 or not) .
        /// </summary>
        /// <param name="platform">source data.</param>
        /// <returns>target data.</returns>
        public static string ToPath(this PlatformPath platform)
        {
            // Chooses by process bitness, not OS, so a 32-bit process on 64-bit Windows gets
            // Path86.
            return AssemblyExtension.Is64BitProcess ? platform.Path64 : platform.Path86;
        }

        /// <summary>
        /// Covert bool type to ReturnTyp
        /// </summary>
        public static ReturnTyp ToValue(this bool value)
        {
            return value ? ReturnTyp.Success : ReturnTyp.GeneralFailure;
        }

        /// <summary>
        /// Covert int type to ReturnTyp
        /// </summary>
        public static ReturnTyp ToValue(this int value)
        {
            // Only the exact Success value maps to Success. Every other number becomes
            // GeneralFailure.
            return (value == (int)ReturnTyp.Success) ? ReturnTyp.Success : ReturnTyp.GeneralFailure;
        }



        /// <summary>
        /// Invoke a method by a Task object with timeout.(The default timeout is 10 minute)
        /// </summary>
        /// <typeparam name="TResult">Result type.</typeparam>
        /// <param name="func">action to run.</param>
        /// <param name="timeout">timeout(minutes) - The default timeout is 10 minute , if input 0 or negative then to be 10 minute.</param>
        public static async Task<TResult> WaitAsync<TResult>(Func<Task<TResult>> func, int timeout)
        {
            // convert timeout to be milliseconds unit
            int targetTimeout = (timeout > 0 ? timeout : 10) * 60 * 1000;

            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                Task<TResult> task = func.Invoke();

                //if the target task is been created, start it.
                if (task.Status == TaskStatus.Created)
                {
                    task.Start();
                }
                
                //await Task.WhenAny few tasks.
                if (await Task.WhenAny(new List<Task> { task, Task.Delay(targetTimeout, tokenSource.Token) }).ConfigureAwait(false) == task)
                {
                    //cancel other
                    tokenSource.Cancel();

                    return await task;
                }
                else
                {
                    // On timeout the task from func is not cancelled and keeps running.
                    throw new TimeoutException("The operation has timed out.");
                }
            }
        }

        /// <summary>
        /// Make delay with a specific interval(seconds)
        /// </summary>
        /// <param name="delayTime">interval seconds.</param>
        public static async Task DelayAsync(int delayTime)
        {
            Stopwatch watcher = Stopwatch.StartNew();
            int delayTimeValue = delayTime * 1000;
            // Delay is in seconds. The continuation does not return to the calling context.
            await Task.Delay(delayTimeValue).ConfigureAwait(false);
            watcher.Stop();
            LoggerHost.Current.Logger.Debug($"Delay a task , cost {watcher.ElapsedMilliseconds} ms.");
        }

        /// <summary>
        /// To retry call from source delegate if it happen any exception during the task execution.
        /// </summary>
        /// <param name="func">source delegate.</param>
        /// <param name="maxTries">total counts of try.</param>
        /// <param name="delayTime">The value setting for delay seconds. (When it try to recall delegate)</param>
        public static async Task<bool> RetryOnFaultAsync(Func<Task<bool>> func, int maxTries, int delayTime)
        {
            int delayTimeValue = delayTime * 1000;
            bool result = false;
            for (int i = 0; ; i++)
            {
                if (i > 0)
                {
                    LoggerHost.Current.Logger.Debug($"Retry {i} time on fault.");
                }
                try
                {
                    result = await func.Invoke().ConfigureAwait(false);
                    if (result)
                    {
                        break;
                    }
                }
                catch
                {
                    if (i == (maxTries - 1))
                    {
                        throw;
                    }
                }
                if (i >= maxTries - 1)
                {
                    break;
                }
                await Task.Delay(delayTimeValue).ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// To retry call from source delegate if it happen any exception during the task execution.
        /// </summary>
        /// <param name="func">source delegate.</param>
        /// <param name="maxTries">total counts of try.</param>
        /// <param name="delayTime">The value setting for delay seconds. (When it try to recall delegate)</param>
        public static async Task<FirmwareResult> RetryOnFaultAsync(Func<Task<FirmwareResult>> func, int maxTries, int delayTime)
        {
            int delayTimeValue = delayTime * 1000;
            FirmwareResult result = FirmwareResult.Empty;
            for (int i = 0; ; i++)
            {
                if (i > 0)
                {
                    LoggerHost.Current.Logger.Debug($"Retry {i} time on fault.");
                }
                try
                {
                    result = await func.Invoke().ConfigureAwait(false);
                    if (!result.IsError)
                    {
                        break;
                    }
                }
                catch
                {
                    if (i == (maxTries - 1))
                    {
                        throw;
                    }
                }
                if (i >= maxTries - 1)
                {
                    break;
                }
                await Task.Delay(delayTimeValue).ConfigureAwait(false);
            }
            return result;
        }        

        private static readonly Type _excludedType = typeof(AssemblyExtension);

        private static string GetMethodName(this MethodBase method)
        {
            string result = method.DeclaringType.FullName;
            try
            {
                if ((result.Contains(">") || (result.Contains("<"))))
                {
                    result = result.Split('<', '>')[1];
                }
                else
                {
                    result = method.Name;
                }

                return result;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Fail to GetMethodName.ex:{ex}");
                return method.Name;
            }
        }

        private static bool IsMatch(this StackFrame frame, params Type[] excludedType)
        {
            string fileName = frame.GetFileName();
            Type targetType = frame.GetMethod()?.DeclaringType;

            return !string.IsNullOrEmpty(fileName)
                && (targetType == null || excludedType.All(p => targetType != p));
        }        
    }
}
