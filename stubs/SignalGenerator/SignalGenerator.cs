// Stand-in for the Godot engine's C# source generator: each [Signal] delegate XEventHandler of a
// partial class becomes an event X and a nested SignalName class holding "X"; both reach the
// connection list that EmitSignal calls.
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

[Generator]
public class SignalGenerator : IIncrementalGenerator
{
	private const string Suffix = "EventHandler";

	/// <summary>
	/// A handler without the EventHandler suffix keeps its whole name as the signal here, whereas
	/// Godot's generator reports it as an error.
	/// </summary>
	private static string EventName(INamedTypeSymbol handler) =>
		handler.Name.EndsWith(Suffix) ? handler.Name.Substring(0, handler.Name.Length - Suffix.Length) : handler.Name;

	public void Initialize(IncrementalGeneratorInitializationContext context)
	{
		var delegates = context.SyntaxProvider.ForAttributeWithMetadataName("Godot.SignalAttribute",
			(node, _) => node is DelegateDeclarationSyntax,
			(ctx, _) => (INamedTypeSymbol)ctx.TargetSymbol);

		context.RegisterSourceOutput(delegates.Collect(), (spc, all) =>
		{
			foreach (var group in all.Where(d => d.ContainingType != null)
				.GroupBy(d => d.ContainingType, SymbolEqualityComparer.Default))
			{
				var type = (INamedTypeSymbol)group.Key;
				var text = new StringBuilder();
				bool inNamespace = !type.ContainingNamespace.IsGlobalNamespace;
				if (inNamespace)
					text.Append("namespace ").Append(type.ContainingNamespace.ToDisplayString()).Append(" {\n");
				text.Append("partial class ").Append(type.Name).Append("\n{\n");
				text.Append("\tpublic new class SignalName : ")
					.Append(type.BaseType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat))
					.Append(".SignalName\n\t{\n");
				foreach (var d in group)
					text.Append("\t\tpublic static readonly string ").Append(EventName(d)).Append(" = \"").Append(EventName(d)).Append("\";\n");
				text.Append("\t}\n");
				foreach (var d in group)
				{
					var name = EventName(d);
					text.Append("\tpublic event ").Append(d.Name).Append(' ').Append(name)
						.Append(" { add => AddSignalHandler(\"").Append(name).Append("\", value); remove => RemoveSignalHandler(\"")
						.Append(name).Append("\", value); }\n");
				}
				text.Append("}\n");
				if (inNamespace)
					text.Append("}\n");
				spc.AddSource(type.ToDisplayString().Replace('.', '_') + ".Signals.g.cs", text.ToString());
			}
		});
	}
}
