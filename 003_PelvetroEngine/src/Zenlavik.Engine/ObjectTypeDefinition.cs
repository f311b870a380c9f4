/*
 * Wraps a type-definition expression and derives facts from its first parameter: its parameter
 * count, whether it is a list object, and its final result type. GetRequiredType runs type
 * inference on that result type and then replaces every type variable, at any depth, with Object
 * so callers get a concrete type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
	public class MathTypeDefinition : XMLRegistered
	{
		public MathOnlyObj TypeDefinition;
		public int ParameterCount { get { return TypeFunctions.GetParameterCount(this.TypeDefinition.Parameter(1)); } }
		/// <summary>
		/// Parameter is one-based, so Parameter(ParameterCount) is the last argument; for To(A,
		/// To(B, C)) the loop steps into To(B, C) and stops at C. A definition with no parameters
		/// is its own result type.
		/// </summary>
		public MathOnlyObj ResultType
		{
			get
			{
				if (this.TypeDefinition.ParameterCount > 0)
				{
					MathOnlyObj checkType = this.TypeDefinition.Parameter(1);
					while (checkType.ParameterCount > 0 && checkType.NameID == NamesTypes.To)
					{
						checkType = checkType.Parameter(checkType.ParameterCount);
					}
					return checkType;
				}
				else
				{
					return this.TypeDefinition;
				}
			}
		}
		public bool IsListObject { get { return TypeFunctions.IsListObject(this.TypeDefinition.Parameter(1)); } }

		public MathTypeDefinition() { }

		public MathTypeDefinition(MathOnlyObj typeDefExpr)
		{
			this.TypeDefinition = typeDefExpr;
		}

		public MathInfo GetRequiredType(ITypeComparer typeComparer)
		{
			var requiredType = TypeInferencer.Inference(ResultType, typeComparer);
			return RemoveTypeVariables(requiredType);
		}

		/// <summary>
		/// Recurses through the parameters and rebuilds a node only when a child changed, so
		/// List(T) with T a type variable becomes List(Object), while a type without type variables
		/// comes back as the same instance.
		/// </summary>
		static MathInfo RemoveTypeVariables(MathInfo requiredType)
		{
			if (requiredType.IsTypeVariable)
			{
				requiredType = Predefined.TypeObject;
			}
			else if (requiredType.ParameterCount > 0)
			{
				// We need to check if one of the parameters is a type variable.
				// If so, we need to replace it with Object
				var newParameters = new List<MathInfo>();
				bool needsReplacement = false;
				foreach (var parameter in requiredType)
				{
					MathInfo fixedParameter = RemoveTypeVariables(parameter);
					if (!fixedParameter.IsSameAs(parameter))
						needsReplacement = true;
					newParameters.Add(fixedParameter);
				}
				if (needsReplacement)
				{
					requiredType = requiredType.ReplaceParameterAndType
						(newParameters, requiredType.ExpressionType);
				}
			}
			return requiredType;
		}

		#region Xmlable
		/// <summary>
		/// The definition is read from the first child element, so the XML must hold one; ToXml
		/// writes it in that position.
		/// </summary>
		public override void FromXml(XElement xml)
		{
			base.FromXml(xml);
			this.TypeDefinition = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements().ElementAt(0));
		}

		public override XElement ToXml()
		{
			XElement xml = base.ToXml();
			xml.Add(this.TypeDefinition.ToXml());
			return xml;
		}
		#endregion

		public override string ToString()
		{
			return this.TypeDefinition.ToString();
		}
	}
}
