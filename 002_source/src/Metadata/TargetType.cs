namespace Framework.Interfaces.Metadata
{
	/// <summary>
	/// 	There are many targets to which metadata can be applied.  At a minimum,
	/// 	they are topics, services, service frames, service points, devices,
	/// 	device frames, and module addresses.  The TargetType class provides access
	/// 	to unique numbers for internal bookeeping.
	/// </summary>
	public static class TargetType
	{
		private const string TOPIC_TARGET_TYPE = "Topic";

		/// <summary>
		/// Each name and id form a pair: Topic is 1 and Device is 2. Change both members of a pair
		/// together.
		/// </summary>
		private const int TOPIC_TARGET_TYPE_ID = 1;

		private const string DEVICE_TARGET_TYPE = "Device";

		private const int DEVICE_TARGET_TYPE_ID = 2;

		public static string Topic
		{
			get { return TOPIC_TARGET_TYPE; }
		}

		public static int TopicId
		{
			get { return TOPIC_TARGET_TYPE_ID; }
		}

		public static string Device
		{
			get { return DEVICE_TARGET_TYPE; }
		}

		public static int DeviceId
		{
			get { return DEVICE_TARGET_TYPE_ID; }
		}
	}
}
