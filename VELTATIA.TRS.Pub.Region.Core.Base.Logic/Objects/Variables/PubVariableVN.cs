/*
 * Defines the "VN" variable, the 1-based position of a volume within the publication, formatted by
 * a number format definition. Three Eval overloads cover different contexts. A page counter
 * supplies the volume number directly, while a node's volume or a given volume is located in
 * pub.Volumes with IndexOf. Each overload returns the no-value stamp for hybrid publications or on
 * exception. Each reads _definitions directly, so Definitions must be read first to fill it.
 */
using System.Collections;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
	/// Comments: Class representing the publication variable for volume number.
	public class PubVariableVN : PubVariable
	{
		public PubVariableVN():base(){}

		#region Class Overrides
		/// <summary>
		/// Built on first read and cached; it holds the one number format definition used by every
		/// Eval overload.
		/// </summary>
		public override CollectionBase Definitions
		{
			get
			{
				if(_definitions==null)
				{
					VariableDefinitionCollection definitions=new VariableDefinitionCollection(this);

					definitions.Add(new NumberFormatVariableDefinition());

					_definitions=definitions;
				}

				return _definitions;
			}
		}

		public override string Identifier
		{
			get {return "VN";}
		}

		public override string LongTitle
		{
			get {return "Volume Number";}
		}

		public override bool IsTabVariable
		{
			get {return true;}
		}

		public override bool IsVolumeNamingVariable
		{
			get {return true;}
		}

		public override bool IsHybridVariable
		{
			get {return false;}
		}

		public override bool IsAutoNumberingVariable
		{
			get {return true;}
		}
		#endregion

		#region Evaluation Methods
		/// <summary>
		/// Takes the number the counter already tracks rather than searching the volume list, and
		/// formats it against the counter's node.
		/// </summary>
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IPageCounter counter,IPublication pub,ILogWriter logger)
		{
			try
			{
				if (HasNoValue(counter)) { return pub.PubOptions.NoValueStamp; }

				string volumeNumber=Convert.ToString(counter.VolumeNumber);

				VariableDefinitionCollection definitions=this._definitions;

				NumberFormatVariableDefinition formatDef=
					definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;

				// The as cast gives null if entry 0 is not a NumberFormatVariableDefinition; the
				// raw number is then returned unformatted.
				if(formatDef!=null)volumeNumber=formatDef.FormatNumber(matchValues,volumeNumber,counter.PubNode,logger);

				return volumeNumber;
			}
			catch (Exception e)
			{
				string message="There was an error retrieving Publisher variable volume ";
				message+="number for node {0}";
				message=string.Format(message,counter.PubNode.Name);
				logger.Write(message,e,MessageSeverity.Warning, string.Empty);

				return pub.PubOptions.NoValueStamp;
			}
		}

        /// <summary>
        /// Node overload; a null node short-circuits to the no-value stamp before HasNoValue would
        /// read node.Publication.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(
            Hashtable matchValues, IPubNode node,
            IPublication pub, log4net.ILog logger)
        {
            try
            {
                if ((node == null) || 
                    (HasNoValue(node)) == true)
                {
                    return pub.PubOptions.NoValueStamp;
                }

                // Cast to the correct type.
                VolumeCollection collection = pub.Volumes as VolumeCollection;

                string volumeNumber = string.Empty;
                // If pub.Volumes is not a VolumeCollection, the number stays empty and that empty
                // string is what gets formatted and returned.
                if (collection != null)
                {
                    // IndexOf is zero-based, so adding 1 gives the displayed number: the third
                    // volume (index 2) yields "3", and a volume missing from the list gives -1 + 1
                    // = "0".
                    volumeNumber = Convert.ToString(collection.IndexOf(node.Volume) + 1);
                }

                VariableDefinitionCollection definitions = this._definitions;

                NumberFormatVariableDefinition formatDef =
                    definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;

                if (formatDef != null)
                {
                    volumeNumber = formatDef.FormatNumber(matchValues, volumeNumber, node, logger);
                }

                return volumeNumber;
            }
            catch (Exception e)
            {
                string message = "There was an error retrieving Publisher variable volume ";
                message += "number for node {0}";
                message = string.Format(message, node.Name);
                logger.Warn(message, e);

                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// Volume overload; it searches for the given volume itself and formats against the
        /// publication instead of a node.
        /// </summary>
        [PubVariableEvaluationMethod]
        private string Eval(
            Hashtable matchValues, IVolume vol,
            IPublication pub, log4net.ILog logger)
        {
            try
            {
                // The hybrid test reads the output type through vol.Publication rather than the
                // pub argument.
                if (HasNoValue(vol)) { return pub.PubOptions.NoValueStamp; }

                // Cast to the correct type.
                VolumeCollection collection = pub.Volumes as VolumeCollection;

                string volumeNumber = string.Empty;
                if (collection != null)
                {
                    volumeNumber = Convert.ToString(collection.IndexOf(vol) + 1);
                }

                VariableDefinitionCollection definitions = this._definitions;

                NumberFormatVariableDefinition formatDef =
                    definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;

                if (formatDef != null)
                {
                    volumeNumber = formatDef.FormatNumber(matchValues, volumeNumber, pub, logger);
                }

                return volumeNumber;
            }
            catch (Exception e)
            {
                string message = "There was an error retrieving Publisher variable volume ";
                message += "number for publication {0}";
                message = string.Format(message, pub.Name);
                logger.Warn(message, e);

                return pub.PubOptions.NoValueStamp;
            }
        }

		/// <summary>
		/// The four overloads reach the publication from a page counter, publication, node or
		/// volume; each returns true only for Hybrid output type.
		/// </summary>
		private bool HasNoValue(IPageCounter counter)
		{
			IPubNode node=counter.PubNode;
			if (node.Publication.OutputType==OutputType.Hybrid) { return true; }
			return false;
		}
		private bool HasNoValue(IPublication pub)
		{
			if (pub.OutputType==OutputType.Hybrid) { return true; }
			return false;
		}
		private bool HasNoValue(IPubNode node)
		{
			if (node.Publication.OutputType==OutputType.Hybrid) { return true; }
			return false;
		}
		private bool HasNoValue(IVolume vol)
		{
			if (vol.Publication.OutputType==OutputType.Hybrid) { return true; }
			return false;
		}
		#endregion
	}
}
