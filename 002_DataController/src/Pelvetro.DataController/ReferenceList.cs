/*
 * Holds a set of math objects that act as references, plus a GUID that is replaced on every Add or
 * Delete given a non-null sequence, so callers can detect changes by comparing ID. The set
 * round-trips through XML, with ToXml writing the items as one child list and FromXml reading that
 * first child back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public class ReferenceList : XMLRegistered
    {
        public Guid ID
        {
            get
            {
                return referenceId;
            }
        }

        public IEnumerable<MathOnlyObj> Items
        {
            get
            {
                return referenceList;
            }
        }

        /// <summary>
        /// Matches only items named ReferenceObject with exactly two parameters, comparing the
        /// second parameter (index 1) with refId through IsSameAs; an empty set returns false.
        /// </summary>
        public bool HasReference(MathOnlyObj refId)
        {
            foreach (MathOnlyObj reference in referenceList)
            {
                if (reference.NameID == NamesReference.ReferenceObject)
                {
                    if (reference.ParameterCount == 2)
                    {
                        if (reference.Parameter(1).IsSameAs(refId))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public void Add(IEnumerable<MathOnlyObj> items)
        {
            if (items != null)
            {
                foreach (MathOnlyObj item in items)
                {
                    referenceList.Add(item);
                }
                // A new ID is issued even when the sequence is empty or every item was already in
                // the set, so a changed ID does not prove the contents changed.
                referenceId = Guid.NewGuid();
            }
        }

        public void Delete(IEnumerable<MathOnlyObj> items)
        {
            if (items != null)
            {
                foreach (MathOnlyObj item in items)
                {
                    referenceList.Remove(item);
                }
                referenceId = Guid.NewGuid();
            }
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            if (xml.FirstNode is XElement references)
            {
                // Loading leaves the ID unchanged and merges the items into the existing set
                // rather than replacing it.
                foreach (XMLRegistered reference in XMLHelper.DeserializeList<XMLRegistered>(references))
                {
                    referenceList.Add((reference as MathOnlyObj));
                }
            }
        }

        public override XElement ToXml()
        {
            XElement result = new XElement("ReferenceList");
            // An empty set writes a bare element with no child, which FromXml then reads back as
            // no items.
            if (referenceList.Count > 0)
            {
                result.Add(XMLHelper.SerializeList(referenceList));
            }

            return result;
        }

        private readonly HashSet<MathOnlyObj> referenceList = new HashSet<MathOnlyObj>();
        private Guid referenceId = Guid.NewGuid();
    }
}
