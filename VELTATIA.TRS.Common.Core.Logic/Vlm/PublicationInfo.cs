/*
 * Mutable holder for a publication's publishing state. The constructor sets sentinel defaults: key
 * -1, DateTime.MinValue for the date, both flags false and no nodeInfo table.
 */
using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
	public class PublicationInfo
	{
		
		//
		// Publication key
		public long PublicationKey;
		public DateTime PublishedDate;
        public bool   IsQueue;
        public bool IsHybrid;
		public Hashtable nodeInfo;

		public  PublicationInfo()
		{
			PublicationKey = -1;
			IsQueue = false;
            IsHybrid = false;
			PublishedDate = DateTime.MinValue;
			nodeInfo = null;
		}
	}
}
