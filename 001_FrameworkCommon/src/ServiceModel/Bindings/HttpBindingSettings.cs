/*
 * Adds HTTP message-size limits and XML reader quotas on top of the inherited timeouts.
 * ApplyBindingSettings first applies the timeouts. Then, only for bindings that derive from
 * HttpBindingBase, it copies the size limits and a fresh XmlDictionaryReaderQuotas built from
 * these properties.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Framework.Common.ServiceModel.Bindings
{
    public abstract class HttpBindingSettings : BindingSettings
    {
        /// <summary>
        /// Every limit defaults to 2147483647, which is int.MaxValue, so by default message size
        /// and XML content are effectively unbounded.
        /// </summary>
        public long MaxReceivedMessageSize { get; set; } = 2147483647;
        public int MaxBufferSize { get; set; } = 2147483647;
        public long MaxBufferPoolSize { get; set; } = 2147483647;
        public int MaxArrayLength { get; set; } = 2147483647;
        public int MaxBytesPerRead { get; set; } = 2147483647;
        public int MaxDepth { get; set; } = 2147483647;
        public int MaxNameTableCharCount { get; set; } = 2147483647;
        public int MaxStringContentLength { get; set; } = 2147483647;

        protected override void ApplyBindingSettings(Binding binding)
        {
            base.ApplyBindingSettings(binding);

            var httpBinding = binding as HttpBindingBase;
            if (httpBinding == null)
            {
                // Non-HTTP bindings such as NetNamedPipeBinding get only the timeouts; the size
                // limits and reader quotas here are never applied to them.
                return;
            }

            httpBinding.MaxBufferPoolSize = MaxBufferPoolSize;
            httpBinding.MaxBufferSize = MaxBufferSize;
            httpBinding.MaxReceivedMessageSize = MaxReceivedMessageSize;
            httpBinding.ReaderQuotas = GetReaderQuota();
        }

        private XmlDictionaryReaderQuotas GetReaderQuota()
        {
            var readerQuota = new XmlDictionaryReaderQuotas
            {
                MaxArrayLength = MaxArrayLength,
                MaxBytesPerRead = MaxBytesPerRead,
                MaxDepth = MaxDepth,
                MaxNameTableCharCount = MaxNameTableCharCount,
                MaxStringContentLength = MaxStringContentLength
            };

            return readerQuota;
        }
    }
}
