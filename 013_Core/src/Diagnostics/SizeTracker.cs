/*
 * Keeps running statistics over the sizes passed to Add: count, last, min, max, sum and average.
 * Add returns the same instance, so it can serve directly as an update result.
 */
using System;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Diagnostics
{
	public class SizeTracker
	{
		public SizeTracker( MessageDirection direction )
		{
			Direction = direction;
		}

		public long Count { get; protected set; }

		public int Last { get; protected set; }

		/// <summary>
		/// Starting at int.MaxValue lets the first Add set Min. Before any Add, Min reads
		/// int.MaxValue and Max reads 0.
		/// </summary>
		public int Min { get; protected set; } = int.MaxValue;


		protected double CumulativeSize { get; set; }

		public double Average
		{
			get
			{
				if( Count == 0 )
				{
					return 0;
				}
				// For sizes 100 and 300, this gives 400 / 2 = 200.
				return CumulativeSize / Count;
			}
		}

		public int Max { get; protected set; }

		public virtual SizeTracker Add( int size )
		{
			Count++;
			Last = size;
			Min = Math.Min( Last, Min );
			Max = Math.Max( Last, Max );
			CumulativeSize += Last;

			return this;
		}

		public MessageDirection Direction { get; }

		public double CumulativeKilobytes { get { return CumulativeSize / 1024; } }
	}
}
