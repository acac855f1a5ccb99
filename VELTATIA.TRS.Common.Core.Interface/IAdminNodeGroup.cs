/*
 * Extends INodeGroup with submission administration data set through typed properties or
 * SetProperty string pairs; SubmissionDateFormat is the only read-only property and returns a
 * DateTimeFormatInfo.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IAdminNodeGroup : INodeGroup
	{
		void SetProperty(string key, string value);
		System.Int64 ApplicationNumber {get;set;}
		string ApplicationType {get;set;}
		string SubmissionType {get;set;}
		System.DateTime SubmissionDate {get;set;}
		string CompanyName {get;set;}
		System.Globalization.DateTimeFormatInfo SubmissionDateFormat {get;}
		int SequenceNumber {get;set;}
	}
}
