using System;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// This attribute is used to tag methods that are called to return pub variable values.
	/// The method tagged with this attribute must have either of the following 2 signatures:
	/// [PubVariableEvaluationMethod]
	/// public (type) MethodName(IPubNode node, int pageNumber){}
	/// [PubVariableEvaluationMethod]
	/// public (type) MethodName(IPubNode node, int pageNumber, IPublication pub){}.
	/// 
	/// The first method signature is used when the pub variable that this method belongs to is being evaluated
	/// via a call to the parameterless Eval method of the pub variable (see PubVariable.Eval(int pageNumber)).
	/// 
	/// The second method signature is used when the pub variable that this method belongs to is being evaluated
	/// via a call to the Eval method of the pub variable with a publication parameter (see PubVariable.Eval(int pageNumber, IPublication pub)).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class PubVariableEvaluationMethod : Attribute
	{
	}
}
