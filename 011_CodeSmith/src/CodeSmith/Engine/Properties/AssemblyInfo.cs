using System.Runtime.CompilerServices;

// The engine's tests reach its internal classes (the license form and its pages among them).
[assembly: InternalsVisibleTo("CodeSmith.Engine.Tests")]
