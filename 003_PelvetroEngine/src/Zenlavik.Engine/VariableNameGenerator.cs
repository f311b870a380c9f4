/*
 * Produces successive variable name IDs seeded from "a"; the first Next already returns the
 * successor, not "a" itself.
 */
namespace Zenlavik.Engine
{
	public class VariableNameGenerator
	{
		int nextVariableName;

		public VariableNameGenerator()
		{
			this.nextVariableName = MathCommon.NameList.RegisterName("a", "");
		}

		public int Next()
		{
			this.nextVariableName = VariableFunctions.GenerateNextVariableName(this.nextVariableName);

			return this.nextVariableName;
		}
	}
}
