/*
 * Generic contract with a TResult Result, an RUrl string, a Start method, a Complated event
 * carrying TResult and an Errored event carrying a string.
 */
using System;

namespace Q.MainExecute.Services.WebAPI
{
    public interface IWebAPI_Base<TResult>
    {
        /// <summary>
        /// API操作完毕
        /// </summary>
        event EventHandler<TEventArgs<TResult>> Complated;
        /// <summary>
        /// 操作发生错误
        /// </summary>
        event EventHandler<TEventArgs<string>> Errored;
        TResult Result { get; set; }
        string RUrl { get; set; }
        void Start();
    }
}
