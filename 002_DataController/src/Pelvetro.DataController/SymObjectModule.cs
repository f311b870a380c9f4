/*
 * Pairs an object module with a member container built from that module at construction. Link and
 * Status keep their default values until callers assign them.
 */
using Pelvetro.VisualDisplay;
using Pelvetro.Engine;

namespace Pelvetro.DataController {
    public class SymObjectModule {
        public ObjectModule Module;
        public MemberContainer Container;
        public MemberLink Link;
        public PelvetroObjectModuleStatus Status;

        public SymObjectModule(ObjectModule module) {
            Module = module;
            Container = new MemberContainer(Module);
        }

        public override string ToString() {
            return $"SymObjectModule - {Module.Name}, Status: {Status}";
        }
    }
}
