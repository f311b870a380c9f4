using System.Xml.Linq;

namespace Pelvetro.Tests;

// The engine (003_PelvetroEngine): type inference of expressions, their XML form, text tokens.
public class EngineTests
{
    // The object index the build hands to the type comparers (SymBuild in the program): here it holds
    // dynamic object definitions made from a type, as the engine builds them for declared objects.
    private sealed class ObjectIndex : IBuildData
    {
        private readonly Dictionary<int, IObjectTypeList> objects = new();
        public IEnumerable<IObjectTypeList> ObjectList => objects.Values;
        public IObjectTypeList GetObjectDefinitionList(int nameId) => objects.GetValueOrDefault(nameId);

        public void Declare(int nameId, MathOnlyObj type, ITypeComparer typeComparer)
        {
            var typeInfo = TypeInferencer.Inference(type, typeComparer);
            objects[nameId] = new DynamicObjectTypeList(new DynamicObjectDefinition(nameId, typeInfo));
        }
    }

    private readonly TypesTypeComparer typeComparer;
    private readonly int x, t, isPositive, identity;

    public EngineTests()
    {
        var names = MathCommon.NameList;
        x = names.RegisterName("x", "Test");
        t = names.RegisterName("t", "Test");
        isPositive = names.RegisterName("IsPositive", "Test");
        identity = names.RegisterName("Identity", "Test");
        int typeVariable = names.RegisterName("T", "Variables");

        var index = new ObjectIndex();
        typeComparer = new TypesTypeComparer(null, index);
        index.Declare(x, new MathOnlyObj(NamesTypes.Integer), typeComparer);
        index.Declare(t, new MathOnlyObj(NamesTypes.Text), typeComparer);
        index.Declare(isPositive, Map(new MathOnlyObj(NamesTypes.Integer), new MathOnlyObj(NamesTypes.Bool)), typeComparer);
        index.Declare(identity, Map(new MathOnlyObj(typeVariable), new MathOnlyObj(typeVariable)), typeComparer);
    }

    private static MathOnlyObj Map(MathOnlyObj from, MathOnlyObj to) => new(NamesTypes.To) { from, to };

    private static MathOnlyObj Call(int functionId, MathOnlyObj argument) => new(functionId) { argument };

    [Fact]
    public void TypeInferenceGivesAFunctionCallTheResultTypeOfItsDefinition()
    {
        MathInfo typed = TypeInferencer.Inference(Call(isPositive, new MathOnlyObj(x)), typeComparer);

        Assert.Equal(NamesTypes.Bool, typed.ExpressionType.NameID);
        Assert.Equal(NamesTypes.Integer, typed.Parameter(1).ExpressionType.NameID);
        Assert.Equal(0, typed.CountTypeErrors());
    }

    [Fact]
    public void TypeInferenceMarksAnArgumentOfTheWrongType()
    {
        MathInfo typed = TypeInferencer.Inference(Call(isPositive, new MathOnlyObj(t)), typeComparer);

        Assert.Equal(1, typed.CountTypeErrors());
        Assert.NotNull(typed.Parameter(1).TypeErrorMsg);
    }

    [Fact]
    public void TypeInferenceSolvesATypeVariableFromTheArgumentAndCarriesItOutward()
    {
        MathInfo onInteger = TypeInferencer.Inference(Call(identity, new MathOnlyObj(x)), typeComparer);
        MathInfo onText = TypeInferencer.Inference(Call(identity, new MathOnlyObj(t)), typeComparer);
        MathInfo nested = TypeInferencer.Inference(Call(isPositive, Call(identity, new MathOnlyObj(t))), typeComparer);

        Assert.Equal(NamesTypes.Integer, onInteger.ExpressionType.NameID);
        Assert.Equal(NamesTypes.Text, onText.ExpressionType.NameID);
        Assert.Equal(0, onText.CountTypeErrors());
        Assert.Equal(1, nested.CountTypeErrors());   // Identity(t) is Text where IsPositive needs an Integer
    }

    [Fact]
    public void ExpressionListsReadBackFromTheXmlTheyAreSavedIn()
    {
        XMLHelper.AddObjectLookup(new RegisteredTypeList());   // as the main window does at start
        var saved = new List<MathOnlyObj> { Call(isPositive, new MathOnlyObj(x)), MathCommon.NewNumber(2.5), MathCommon.NewText("two words") };

        XElement xml = XMLHelper.SerializeList(saved);
        List<MathOnlyObj> loaded = XMLHelper.DeserializeList<MathOnlyObj>(XElement.Parse(xml.ToString()));

        Assert.Equal(saved.Count, loaded.Count);
        Assert.All(saved.Zip(loaded), pair => Assert.True(pair.First.IsSameAs(pair.Second), pair.First.ToString()));
        Assert.Equal(2.5, MathCommon.GetReal(loaded[1]));
        Assert.Equal("two words", loaded[2].Properties.GetText());
    }

    [Fact]
    public void TextSplitIntoTokensJoinsBackToTheSameText()
    {
        const string text = "ab 12\tx\r\ny";

        MathOnlyObj tokens = MathCommon.Tokenize(text);

        Assert.Equal(NamesText.TokenList, tokens.NameID);
        Assert.Equal(text, MathCommon.TextFromTokenList(tokens));
    }
}
