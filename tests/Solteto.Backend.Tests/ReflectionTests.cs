/*
 * Tests the reflection helpers against the small types at the end of the file. Classes finds types
 * by name, base type and attribute; Fields, Properties, DataMembers, Methods and Constructors
 * reach members of any visibility; the visibility extensions map access modifiers to Visibility
 * flags; Mixins make one type stand in for another in lookups and construction; and DictionaryView
 * reads several dictionaries as one. Assertions on member lists depend on the order in which the
 * helpers return them.
 */
using System.Reflection;

using Solteto.Backend.Attributes;
using Solteto.Backend.Reflections;
using Solteto.Backend.Util;

using Xunit;

namespace Solteto.Backend.Tests;

public class ReflectionTests
{
    private static readonly Assembly Tests = typeof(ReflectionTests).Assembly;

    [Fact]
    public void ClassesFindTypesByNameInheritanceAndAttribute()
    {
        // GetTypes takes an assembly or a predicate over assemblies; GetType resolves full names,
        // system types included, and short names when an assembly is given.
        Assert.Contains(typeof(Square), Classes.GetTypes(Tests));
        Assert.Contains(typeof(Square), Classes.GetTypes(assembly => assembly == Tests));
        Assert.Same(typeof(Square), Classes.GetType(typeof(Square).FullName!));
        Assert.Same(typeof(string), Classes.GetType("System.String"));
        Assert.Same(typeof(Square), Classes.GetType("Square", Tests));
        Assert.Same(typeof(Shape.Corner), Classes.GetNestedType(typeof(Shape), "Corner"));

        // Without flags, the base type and abstract types are included; name lengths 5, 6 and 6
        // put Shape first, with Square ahead of Circle in the order found.
        Assert.Equal([typeof(Shape), typeof(Square), typeof(Circle)], Classes.FindAllInheriting<Shape>(Tests).OrderBy(t => t.Name.Length));
        Assert.Equal([typeof(Square), typeof(Circle)], Classes.FindAllInheriting(typeof(Shape), Tests, InheritFlags.ExcludeAbstract).OrderBy(t => t.Name.Length));
        // InheritFlags.None leaves out the base type itself; no assembly is named here.
        Assert.DoesNotContain(typeof(Shape), Classes.FindAllInheriting<Shape>(InheritFlags.None));
        Assert.Equal([typeof(Circle)], Classes.GetTypesWithAttribute<MarkerAttribute>(Tests));
        Assert.Same(typeof(Square), TypeCache.Get(typeof(Square).FullName!));
    }

    [Fact]
    public void UnknownTypesThrowTypeNotFound()
    {
        Assert.Throws<TypeNotFoundException>(() => Classes.GetType("No.Such.Type"));
        // With includeSystem off, even a system type's full name is not found.
        Assert.Throws<TypeNotFoundException>(() => Classes.GetType("System.String", includeSystem: false));
        Assert.Throws<TypeNotFoundException>(() => Classes.GetType("NoSuchType", Tests));
        Assert.Throws<TypeNotFoundException>(() => Classes.GetNestedType(typeof(Shape), "NoSuchType"));
        Assert.Throws<TypeNotFoundException>(() => TypeCache.Get("No.Such.Type"));
    }

    [Fact]
    public void LoadingAnAssemblyLogsAtDebug()
    {
        // The debug log goes to Console.Out, so it is captured, and the console is restored even
        // if the load throws.
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { Assert.Same(typeof(LyBackend).Assembly, LyAssembly.Load("Solteto.Backend")); }
        finally { Console.SetOut(console); }
        Assert.StartsWith("[DEBUG] LyAssembly: Successfully loaded assembly: Solteto.Backend, Version=", log.ToString());
    }

    [Fact]
    public void FieldsAndPropertiesReadWriteAndFind()
    {
        var holder = new Holder(1);
        Fields.Write(holder, "secret", 5);
        Assert.Equal(5, Fields.Read<int>(holder, "secret"));
        Assert.Equal("shared", Fields.Read<string>(typeof(Holder), "shared"));
        // Without a depth, only the object's own type is searched, so the base's private field is
        // missing; depth 1 adds one base level and IgnoreDepth adds every level.
        Assert.DoesNotContain(Fields.FindAll(holder), f => f.Name == "baseTagged");
        Assert.Contains(Fields.FindAll<Holder>(depth: 1), f => f.Name == "baseTagged");
        Assert.Equal(["Tagged"], Fields.FindAllWith<MarkerAttribute>(holder).Select(f => f.Name));
        Assert.Equal(["Tagged", "baseTagged"], Fields.FindAllWith<MarkerAttribute>(typeof(Holder), Fields.IgnoreDepth).Select(f => f.Name));

        Properties.Write(holder, "Name", "changed");
        Assert.Equal("changed", Properties.Read<string>(holder, "Name"));
        // Unlike the base's private field, the base's public property is found without a depth,
        // and depth 1 does not list it twice.
        Assert.Equal(["TaggedProperty", "BaseProperty"], Properties.FindAllWith<MarkerAttribute>(holder).Select(p => p.Name));
        Assert.Equal(["TaggedProperty", "BaseProperty"], Properties.FindAllWith<MarkerAttribute>(typeof(Holder), depth: 1).Select(p => p.Name));
        Assert.Single(Properties.FindAll<Holder>(depth: 1), p => p.Name == "BaseProperty");
    }

    [Fact]
    public void DataMembersTreatFieldsAndPropertiesAlike()
    {
        var holder = new Holder(3);
        DataMembers.Write(holder, "Name", "data");
        Assert.Equal("data", DataMembers.Read<string>(holder, "Name"));
        // A member kind narrows the search; asking for the wrong kind returns null rather than
        // throwing.
        Assert.Equal(3, DataMembers.Read<int>(holder, "secret", DataMemberType.Field));
        Assert.Equal("shared", DataMembers.Read<string>(typeof(Holder), "shared"));
        Assert.Null(DataMembers.Find(typeof(Holder), "Name", DataMemberType.Field));
        Assert.Null(DataMembers.Find(typeof(Holder), "secret", DataMemberType.Property));

        // Find returns a wrapper that gives the member's kind, data type and whether it is public;
        // Name is a private property.
        var name = DataMembers.Find<Holder>("Name")!;
        Assert.IsType<PropertyMemberInfo>(name);
        Assert.Equal(typeof(string), name.DataType);
        Assert.False(name.IsPublic);
        Assert.True(DataMembers.Find(holder, "Tagged")!.IsPublic);

        Assert.Contains(DataMembers.FindAll(holder), m => m.Name == "secret");
        Assert.DoesNotContain(DataMembers.FindAll<Holder>(), m => m.Name == "baseTagged");
        Assert.Contains(DataMembers.FindAll<Holder>(depth: 1), m => m.Name == "baseTagged");
        Assert.Single(DataMembers.FindAll<Holder>(depth: 1), m => m.Name == "BaseProperty");
        // Marked members come as the type's fields, then its properties, then the inherited
        // property; IgnoreDepth adds the base's private field last.
        Assert.Equal(["Tagged", "TaggedProperty", "BaseProperty"], DataMembers.FindAllWith<MarkerAttribute>(holder).Select(m => m.Name));
        Assert.Equal(["Tagged", "TaggedProperty", "BaseProperty", "baseTagged"],
            DataMembers.FindAllWith<MarkerAttribute>(typeof(Holder), DataMembers.IgnoreDepth).Select(m => m.Name));
    }

    [Fact]
    public void MethodsAndConstructorsReachNonPublicMembers()
    {
        var holder = new Holder(2);
        Assert.Equal(8, Methods.Find<Holder>("Twice").Invoke<int>(holder, 4));
        Assert.Equal(10, Methods.Invoke(holder, "Twice", 5));
        Assert.Equal(5, Methods.FindStatic(typeof(Holder), "Add").Invoke(2, 3));
        Assert.Equal(7, Methods.Invoke(typeof(Holder), "Add", 3, 4));
        Assert.Single(Methods.FindAll(typeof(Holder), "Twice"));
        Assert.Equal("Show", Methods.Find<Holder>("Show").Name);
        // Show is overloaded, and the argument's type picks the overload: a string gives "text x",
        // an int gives "number 2".
        Assert.Equal("text x", Methods.Invoke(typeof(Holder), "Show", "x"));
        Assert.Equal("number 2", Methods.Invoke(typeof(Holder), "Show", 2));

        // Construct uses the private parameterless constructor, so secret keeps its initial value
        // of 1.
        Assert.Equal(1, Fields.Read<int>(Constructors.Construct<Holder>(), "secret"));
        // Engine is abstract; the implementation built is Motor, through its private constructor.
        Assert.IsType<Motor>(Constructors.ConstructImplementation<Engine>());
        Assert.IsType<Motor>(Constructors.ConstructImplementation(typeof(Engine), InheritFlags.None));
        Assert.Empty(Constructors.Find<Holder>()!.GetParameters());
        Assert.Single(Constructors.Find(typeof(Holder), 1)!.GetParameters());
        // Find wants exactly this many parameters and returns null for three; FindFuzzy still
        // returns a constructor, and for Circle, which has no parameterless one, it returns the
        // one-parameter constructor.
        Assert.Null(Constructors.Find<Holder>(3));
        Assert.NotNull(Constructors.FindFuzzy<Holder>(3));
        Assert.Single(Constructors.FindFuzzy(typeof(Circle), 0)!.GetParameters());
        Assert.Equal(2, Constructors.FindAll<Holder>().Length);
        Assert.Single(Constructors.FindAll<Holder>(BindingFlags.Instance | BindingFlags.Public));
    }

    [Fact]
    public void MemberExtensionsTellVisibility()
    {
        Visibility Of(string field) => Fields.Find<Holder>(field)!.Visibility();
        Assert.Equal(Visibility.Private, Of("secret"));
        Assert.Equal(Visibility.Public, Of("Tagged"));
        Assert.Equal(Visibility.Protected, Of("family"));
        Assert.Equal(Visibility.Internal, Of("inside"));
        // Both protected internal and private protected map to Protected together with Internal,
        // for fields and methods alike.
        Assert.Equal(Visibility.Protected | Visibility.Internal, Of("either"));
        Assert.Equal(Visibility.Protected | Visibility.Internal, Of("both"));
        Assert.Equal(Visibility.Protected | Visibility.Internal, Methods.Find<Holder>("Derived").Base.Visibility());
        Assert.Equal(Visibility.Private, Methods.Find<Holder>("Twice").Base.Visibility());
        // Accessor visibility is reported per accessor: Name's getter is private, TaggedProperty's
        // setter protected.
        Assert.Equal(Visibility.Private, Properties.Find<Holder>("Name").GetterVisibility());
        Assert.Equal(Visibility.Protected, Properties.Find<Holder>("TaggedProperty").SetterVisibility());
    }

    [Fact]
    public void MixinsReplaceTheTypesThatNeedThem()
    {
        // Greeting needs a mixin and LoudGreeting declares itself one for it, so lookups by
        // Greeting's name return LoudGreeting, GetTypes drops Greeting, and constructing Greeting
        // builds LoudGreeting.
        Assert.Same(typeof(LoudGreeting), Classes.GetType(typeof(Greeting).FullName!));
        // Farewell also needs a mixin and resolves to its subclass ShortFarewell, which carries no
        // Mixin attribute.
        Assert.Same(typeof(ShortFarewell), Classes.GetType("Farewell", Tests));
        Assert.DoesNotContain(typeof(Greeting), Classes.GetTypes(Tests));
        Assert.Equal("HELLO", Constructors.Construct<Greeting>().Text);
        // TryGetSource maps a mixin back to the type it replaces and fails for a plain subclass.
        Assert.True(Mixins.TryGetSource(typeof(LoudGreeting), out var source));
        Assert.Same(typeof(Greeting), source);
        Assert.False(Mixins.TryGetSource(typeof(PlainGreeting), out _));

        // A mixin set at run time redirects construction of Engine; the finally maps Engine back
        // to itself so other tests still get Motor.
        Mixins.SetMixin(typeof(Engine), typeof(Turbine));
        try
        {
            Assert.IsType<Turbine>(Constructors.Construct(typeof(Engine)));
            Assert.IsType<Turbine>(Constructors.ConstructImplementation<Engine>(InheritFlags.IncludeBase));
        }
        finally
        {
            Mixins.SetMixin(typeof(Engine), typeof(Engine));
        }
    }

    [Fact]
    public void DictionaryViewReadsSeveralDictionariesInOrder()
    {
        var first = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 };
        var second = new Dictionary<string, int> { ["b"] = 20, ["c"] = 3 };
        var view = new DictionaryView<string, int>(first, second);

        // Lookups search the dictionaries in order, so "b" comes from the first; a missing key
        // gives the default 0 rather than throwing.
        Assert.Equal(2, view["b"]);
        Assert.Equal(3, view["c"]);
        Assert.Equal(0, view["z"]);
        Assert.False(view.TryGetValue("z", out _));
        Assert.True(view.ContainsKey("c"));
        // Count counts distinct keys, 3 here, while Keys, Values and enumeration list every entry,
        // duplicates included.
        Assert.Equal(3, view.Count);
        Assert.Equal(["a", "b", "b", "c"], view.Keys);
        Assert.Equal([1, 2, 20, 3], view.Values);
        Assert.Equal([new("a", 1), new("b", 2), new("b", 20), new KeyValuePair<string, int>("c", 3)], view);

        // The view reads the dictionaries live, so an entry added later shows up and raises the
        // count.
        first["d"] = 4;
        Assert.Equal(4, view["d"]);
        Assert.Equal(4, view.Count);
    }
}

// Members that only reflection reaches.
#pragma warning disable CS0169, CS0414, CS0649

[AttributeUsage(AttributeTargets.All)]
public class MarkerAttribute : Attribute;

public abstract class Shape
{
    public class Corner;
}

public class Square : Shape;

[Marker]
public class Circle : Shape
{
    /// <summary>
    /// The only constructor takes one parameter and is private.
    /// </summary>
    private Circle(int radius) => _ = radius;
}

public class HolderBase
{
    /// <summary>
    /// A private field reachable only by searching base levels, beside an inherited public
    /// property.
    /// </summary>
    [Marker] private int baseTagged;
    [Marker] public int BaseProperty { get; set; }
}

public class Holder : HolderBase
{
    /// <summary>
    /// One field for each access modifier serves the visibility checks; the static field also gives
    /// Name its initial value.
    /// </summary>
    private static string shared = "shared";
    private int secret = 1;
    [Marker] public int Tagged;
    protected int family;
    internal int inside;
    protected internal int either;
    private protected int both;

    /// <summary>
    /// The private parameterless constructor is what Construct uses; the public one sets secret.
    /// </summary>
    private Holder()
    {
    }

    public Holder(int secret) => this.secret = secret;

    private string Name { get; set; } = shared;
    [Marker] public int TaggedProperty { get; protected set; }

    private int Twice(int value) => value * 2;
    private static int Add(int a, int b) => a + b;
    private static string Show(int value) => $"number {value}";
    private static string Show(string value) => $"text {value}";
    private protected void Derived() { }
}

/// <summary>
/// Abstract, with Motor and Turbine as implementations; Turbine comes into play only as a run-time
/// mixin.
/// </summary>
public abstract class Engine;

public class Motor : Engine
{
    private Motor()
    {
    }
}

public class Turbine : Engine;

[NeedsMixin]
public class Greeting
{
    public virtual string Text => "hello";
}

public class PlainGreeting : Greeting;

/// <summary>
/// Derives through PlainGreeting yet still stands in for Greeting.
/// </summary>
[Mixin(typeof(Greeting))]
public class LoudGreeting : PlainGreeting
{
    public override string Text => "HELLO";
}

/// <summary>
/// Needs a mixin that no type names; lookups find ShortFarewell.
/// </summary>
[NeedsMixin]
public class Farewell;

public class ShortFarewell : Farewell;
