/*
 * Holds the type found for one named item, together with its object definition, error message and
 * location, and can print or compare itself. The constructor that takes an object definition
 * normalizes the type before storing it, while the others store or copy fields as given.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    public class TypeResult
    {
        internal int NameID { get; private set; }
        internal MathInfo Type;
        internal IObjectDefinition ObjectDefinition;
        internal TypeErrorMessage ErrorMessage;
        internal MathLocation Location;

        internal TypeResult(MathInfo presetType, int nameId)
        {
            this.NameID = nameId;
            this.Type = presetType;
        }

        /// <summary>
        /// A List with exactly one parameter is unwrapped, so List(Integer) is stored as Integer
        /// while List(Integer, String) stays a list. The result is then passed through SetTypes
        /// with Predefined.TypeType.
        /// </summary>
        internal TypeResult(MathInfo type, int nameId, IObjectDefinition objDef)
        {
            this.NameID = nameId;
            if (type.NameID == NamesCode.List && type.ParameterCount == 1)
            {
                type = type.Parameter(1);
            }
            this.Type = type.SetTypes(Predefined.TypeType);
            this.ObjectDefinition = objDef;
        }

        internal TypeResult(TypeResult typeResult)
        {
            this.NameID = typeResult.NameID;
            this.Type = typeResult.Type;
            this.ObjectDefinition = typeResult.ObjectDefinition;
            this.ErrorMessage = typeResult.ErrorMessage;
            this.Location = typeResult.Location;
        }

        /// <summary>
        /// Shows the names looked up for NameID and for the type's head name, plus an error marker
        /// when ErrorMessage is set.
        /// </summary>
        public override string ToString()
        {
            string name = MathCommon.NameList.GetName(NameID);
            string typeName = MathCommon.NameList.GetName(Type.NameID);
            string error = string.Empty;
            if (ErrorMessage != null)
                error = " - Error";
            return string.Format("TypeResult: {0} :: {1} {2}", name, typeName, error);
        }

        /// <summary>
        /// Two results match when their NameID and Type agree; the object definition, error message
        /// and location are not compared.
        /// </summary>
        internal bool IsSameAs(TypeResult typeResult)
        {
            if (this.NameID != typeResult.NameID)
                return false;

            if (!Type.IsSameAs(typeResult.Type))
                return false;
            return true;
        }
    }
}
