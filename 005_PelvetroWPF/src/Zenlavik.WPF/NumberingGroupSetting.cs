/*
 * Collects numbering groups without duplicates, judged by IsSameAs, and builds two setting
 * expressions from them: one listing every group, and one naming the first numbered group name not
 * yet taken.
 */
namespace Zenlavik.WPF
{
    using System.Collections.Generic;

    using Engine;

    /// <summary>
    /// Maintains the list of available numbering groups.
    /// </summary>
    class NumberingGroupSetting
    {
        internal int Count
        {
            get { return this.groupsList.Count; }
        }

        internal void Add(MathOnlyObj group)
        {
            // A group equal by IsSameAs to one already held is ignored, so Count counts distinct
            // groups.
            if (!this.Contains(group))
            {
                this.groupsList.Add(group);
            }
        }

        private bool Contains(MathOnlyObj group)
        {
            var found = false;

            foreach (var item in this.groupsList)
            {
                if (item.IsSameAs(group))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Build the group list math object.
        /// </summary>
        private MathOnlyObj BuildGroupList()
        {
            // With no groups the setting holds a None object rather than an empty list.
            if (this.groupsList.Count == 0)
            {
                return new MathOnlyObj(NamesCore.None);
            }

            var groupList = new MathOnlyObj(NamesCode.List);

            foreach (var group in this.groupsList)
            {
                groupList.Add(group);
            }

            return groupList;
        }

        internal MathOnlyObj BuildFirstUnusedGroup()
        {
            var groupName = "NumberingGroup";
            var groupNum = 1;
            MathOnlyObj unregisteredGroup;

            // Tries NumberingGroup1, NumberingGroup2 and so on, registering each name under
            // "Settings", until one is not in the list. With groups 1 and 2 held, the loop
            // registers three names and returns NumberingGroup3.
            while (true)
            {
                var groupCode = MathCommon.NameList.RegisterName(groupName + groupNum, "Settings");
                unregisteredGroup = new MathOnlyObj(groupCode);
                if (!this.Contains(unregisteredGroup))
                {
                    break;
                }

                groupNum++;
            }

            // The collection initializer adds the free group as the single child of the
            // unused-group setting.
            var numbering = new MathOnlyObj(NamesSettings.UnusedNumberingGroupSetting)
            {
                unregisteredGroup
            };

            return numbering;
        }

        /// <summary>
        /// Return the math expression with the current list of group names.
        /// </summary>
        internal MathOnlyObj BuildNumberingGroupsSetting()
        {
            // The result is the groups setting wrapping either the list of groups or None.
            var list = new MathOnlyObj(NamesSettings.NumberingGroupsSetting)
            {
                this.BuildGroupList()
            };

            return list;
        }

        private readonly List<MathOnlyObj> groupsList = new List<MathOnlyObj>();
    }
}
