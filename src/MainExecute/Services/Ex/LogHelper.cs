/*
 * These are extension methods on any object that write to log4net at info, warn, error or fatal
 * level, with an optional exception attached. Each string overload looks up a logger named after
 * the caller's runtime type. Each object overload serializes its argument to JSON with Newtonsoft
 * and passes the text to the string overload of the same level. A string argument binds to the
 * string overload because that overload is more specific, so strings are never JSON-quoted.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Q.MainExecute.Services.Ex
{
	internal static class LogHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void iLog(this object obj, string logText, Exception? ex = null)
		{
			// The logger comes from obj.GetType() on every call, so a derived class logs under its
			// own type, not the base class. A null receiver throws here.
			var log = LogManager.GetLogger( obj.GetType());
			if (ex == null)
				log.Info(logText);
			else
				log.Info(logText, ex);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void iLog(this object obj, object logObj, Exception? ex = null)
		{
			// Any object is turned into JSON text first, so anonymous objects and models are
			// logged as their fields.
			var logText = JsonConvert.SerializeObject(logObj);
			obj.iLog(logText, ex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void wLog(this object obj, string logText, Exception? ex = null)
		{
			var log = LogManager.GetLogger(obj.GetType());
			if (ex == null)
				log.Warn(logText);
			else
				log.Warn(logText, ex);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void wLog(this object obj, object logObj, Exception? ex = null)
		{
			var logText = JsonConvert.SerializeObject(logObj);
			obj.wLog(logText,ex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void eLog(this object obj, string logText, Exception? ex = null)
		{
			var log = LogManager.GetLogger(obj.GetType());
			if (ex == null)
				log.Error(logText);
			else
				log.Error(logText, ex);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void eLog(this object obj, object logObj, Exception? ex = null)
		{
			var logText = JsonConvert.SerializeObject(logObj);
			obj.eLog(logText,ex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void fLog(this object obj, string logText, Exception? ex = null)
		{
			var log = LogManager.GetLogger(obj.GetType());
			if (ex == null)
				log.Fatal(logText);
			else
				log.Fatal(logText, ex);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void fLog(this object obj, object logObj, Exception? ex = null)
		{
			var logText = JsonConvert.SerializeObject(logObj);
			obj.fLog(logText, ex);
		}
	}
}
