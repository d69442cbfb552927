/*
 * Generic holders that carry one or two payload values, set either through the constructor or
 * later through the public properties.
 */
namespace Q.MainExecute.Services
{
    public class TEventArgs<TData>
    {
        public TData Data { get; set; }
        public TEventArgs() { }
        public TEventArgs(TData data)
        {
            Data = data;
        }
    }

    public class TEventArgs<TData,TData2>
    {
        public TData Data { get; set; }

        public TData2 Data2 { get; set; }

        /// <summary>
        /// The parameterless constructor leaves both values at their type defaults.
        /// </summary>
        public TEventArgs() { }
        public TEventArgs(TData data,TData2 data2)
        {
            Data = data;
            Data2 = data2;
        }

    }
}
