/*
 * Tags a settings property with an event type name; when that property changes, SaveCloneToService
 * hands this attribute to ExecuteUsedChanged.
 */
using System;
using System.Runtime.CompilerServices;

namespace Q.MainExecute.Services
{
    /// <summary>
    /// One per property, so a single changed property yields at most one notification.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class UsedAttribute : Attribute
    {
        string _eventType;
        public string EventType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _eventType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _eventType = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UsedAttribute(string eventType)
        {
            EventType = eventType;
        }
    }
}
