/*
 * Compiles named time dimensions into one LINQ expression lambda that maps a DateTime to the
 * matching instance; each instance is a set of conditions over a DateTime written as text.
 * Definitions come from an instance array, a DimensionDefinition or an XML string. Each
 * non-default definition is cleaned, split into bracketed statement groups, rewritten with {n}
 * placeholders and built into a boolean expression over one shared DateTime parameter. The
 * instance conditions are chained into nested conditionals, with the default instance as the last
 * fallback. Compiled dimensions are cached by name with whitespace removed, and definitions can
 * refer to them, so a dimension must be compiled before any definition that uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;

using Framework.Common.Time.Primitives;
using Framework.Common.Time.Serialization;

namespace Framework.Common.Time
{
    public class DimensionEngine
    {
        /// <summary>
        /// Guards lazy creation of the shared Default engine.
        /// </summary>
        private static readonly object _singletonLockObject = new object();
        private static DimensionEngine _singleton;
        /// <summary>
        /// Marker text for the fallback instance: a definition exactly equal to it compiles to no
        /// condition, and QuickFailCheck requires at least one definition that contains it.
        /// </summary>
        public const string DefaultInstanceName = "[Default Instance]";
        /// <summary>
        /// Single DateTime parameter shared by every expression this engine builds; the final
        /// lambda in Compile declares this same object, so the property accesses built in
        /// BuildLeftExpression bind to the lambda's argument.
        /// </summary>
        private readonly ParameterExpression _parameterDateTime;
        /// <summary>
        /// Cache of compiled dimensions keyed by name with all whitespace removed, so "Work Hours"
        /// and "WorkHours" are the same entry; definitions refer to other dimensions through these
        /// keys.
        /// </summary>
        private readonly Dictionary<string, Dimension> CompiledDimensions = new Dictionary<string, Dimension>();

        /// <summary>
        /// Maps definition words to DateTime property names, consulted only after an exact DateTime
        /// property lookup fails; e.g. "HourofDay" becomes Hour and "DayofMonth" becomes Day.
        /// </summary>
        private static readonly Dictionary<string, string> DateTimeMapping = new Dictionary<string, string>()
        {
            {"HourofDay", "Hour"},
            {"Year", "Year"},
            {"DayofMonth", "Day"},
            {"DayofWeek", "DayOfWeek"}
        };

        /// <summary>
        /// The parameter is created before BuildPrimitives runs, so whatever that call does through
        /// this engine can already build expressions.
        /// </summary>
        public DimensionEngine()
        {
            _parameterDateTime = Expression.Parameter(typeof(DateTime));
            PrimitivesBuilder.BuildPrimitives(this);
        }

        /// <summary>
        /// Lazily creates one shared engine; the lock is taken on every read, so two concurrent
        /// first callers cannot both store a new engine.
        /// </summary>
        public static DimensionEngine Default
        {
            get
            {
                lock (_singletonLockObject)
                {
                    if (_singleton == null)
                    {
                        _singleton = new DimensionEngine();
                    }
                    return _singleton;
                }
            }
        }

        /// <summary>
        /// Returns the stored Name of each cached dimension, which keeps its original spacing,
        /// unlike the cache keys.
        /// </summary>
        public string[] ListDimensions()
        {
            return (from str in CompiledDimensions.Keys select CompiledDimensions[str].Name).ToArray();
        }

        /// <summary>
        /// Looks up by the whitespace-free form of the name; returns null, not an exception, when
        /// no dimension matches.
        /// </summary>
        public Dimension GetDimension(string name)
        {
            if (CompiledDimensions.ContainsKey(RemoveSpaces(name)))
            {
                return CompiledDimensions[RemoveSpaces(name)];
            }
            return null;
        }

        /// <summary>
        /// Never overwrites: a cached dimension with this name is returned as is, even if these
        /// instances differ.
        /// </summary>
        public Dimension Compile(string name, DimensionInstance[] instances)
        {
            return Compile(name, instances, false);
        }

        /// <summary>
        /// Main compile path: validates, builds each instance's condition, chains the conditions
        /// into one lambda and caches the result.
        /// </summary>
        public Dimension Compile(string name, DimensionInstance[] instances, bool overwriteExistingDimension)
        {
            if (instances == null)
            {
                throw new ArgumentNullException("instances");
            }

            // Check if this dimension has been compiled before; if so, return it,
            // or remove it when overwriting is requested.
            string noSpacesDimensionName = RemoveSpaces(name);
            // With overwrite off, the existing entry wins and the new instances are ignored
            // without being validated.
            if (CompiledDimensions.ContainsKey(noSpacesDimensionName))
            {
                if (!overwriteExistingDimension)
                {
                    return CompiledDimensions[noSpacesDimensionName];
                }
                // Removal happens before validation, so if the new definitions then fail to
                // compile, the old dimension is no longer in the cache.
                CompiledDimensions.Remove(noSpacesDimensionName);
            }

            QuickFailCheck(instances);

            try
            {
                for (int i = 0; i < instances.Length; i++)
                {
                    // Stores the built condition on the caller's own instance objects; a
                    // definition equal to DefaultInstanceName gets null, which BuildConditional
                    // uses to find the fallback.
                    instances[i].Expression = BuildCompoundExpression(instances[i].Definition);
                }

                // The lambda's only parameter is the shared _parameterDateTime, so every instance
                // condition evaluates against the same DateTime argument.
                Expression<Func<DateTime, DimensionInstance>> finalLambda = Expression.Lambda<Func<DateTime, DimensionInstance>>(BuildConditional(instances), new[] { _parameterDateTime });
                Dimension dimension = new Dimension(name, finalLambda, instances);
                CompiledDimensions.Add(RemoveSpaces(dimension.Name), dimension);
                return dimension;
            }
            catch (DimensionEngineException)
            {
                // Engine and syntax errors, SyntaxException included, pass through unchanged so
                // their ErrorCode survives.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, such as mismatched operand types in a comparison or a lookup
                // with no match, is reported as a general syntax error with the original as inner
                // exception.
                throw SyntaxException.GeneralError(e);
            }
        }

        /// <summary>
        /// Copies each definition into a new DimensionInstance and compiles without overwriting, so
        /// a cached dimension of the same name is returned instead.
        /// </summary>
        public Dimension Compile(DimensionDefinition dimension)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException("dimension");
            }

            var instances = new List<DimensionInstance>();
            foreach (DimensionInstanceDefinition instance in dimension.Instances)
            {
                instances.Add(new DimensionInstance(instance.Name, instance.Definition, instance.InstanceId));
            }
            return Compile(dimension.DimensionName, instances.ToArray());
        }

        /// <summary>
        /// Parses XML with a Dimension element that has a DimensionName attribute and Instance
        /// children carrying Name, Definition and InstanceID attributes, then hands off to the
        /// array-based Compile.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "DimensionName")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "InstanceID")]
        public Dimension Compile(string dimensionDefinition, bool overwriteExistingDimension)
        {
            if (String.IsNullOrEmpty(dimensionDefinition))
            {
                throw new ArgumentNullException("dimensionDefinition");
            }

            var dimensionDef = new XmlDocument();

            var settings = new XmlReaderSettings();
            // DTDs are ignored rather than processed or rejected.
            settings.DtdProcessing = DtdProcessing.Ignore;

            using (var stringReader = new StringReader(dimensionDefinition))
            {
                XmlReader xmlReader = XmlReader.Create(stringReader, settings);
                dimensionDef.Load(xmlReader);
            }
            
            // The path is relative to the document, so the root element itself must be named
            // Dimension.
            XmlNode dimensionNode = dimensionDef.SelectSingleNode("Dimension");
            if (dimensionNode == null)
            {

                throw new SyntaxException("Could not locate the 'Dimension' element");
            }

            XmlAttribute dimensionNameAttribute = dimensionNode.Attributes["DimensionName"];
            if (dimensionNameAttribute == null || String.IsNullOrEmpty(dimensionNameAttribute.Value))
            {
                throw new SyntaxException("Could not locate the 'DimensionName' attribute on the 'Dimension' element");
            }

            string dimensionName = dimensionNameAttribute.Value;

            // Only direct Instance children are picked up.
            XmlNodeList instances = dimensionNode.SelectNodes("Instance");
            // Do not allow dimensions with NO instances!
            if (instances.Count == 0)
            {
                throw new SyntaxException("A Dimension requires at least one Instance definition.");
            }

            var parsedInstances = new List<DimensionInstance>();
            foreach (XmlNode node in instances)
            {
                XmlAttribute instanceNameAttribute = node.Attributes["Name"];
                if (instanceNameAttribute == null || String.IsNullOrEmpty(instanceNameAttribute.Value))
                {
                    throw new SyntaxException("Could not locate the 'Name' attribute on an 'Instance' element");
                }
                string instanceName = instanceNameAttribute.Value;

                XmlAttribute instanceDefinitionAttribute = node.Attributes["Definition"];
                if (instanceDefinitionAttribute == null || String.IsNullOrEmpty(instanceDefinitionAttribute.Value))
                {
                    throw new SyntaxException("Could not locate the 'Definition' attribute on an 'Instance' element");
                }
                // The parser has already decoded entities in attribute values, so this only
                // changes text that still holds the literal sequences, as when the source wrote
                // "&amp;gt;".
                string instanceDefinition = instanceDefinitionAttribute.Value.Replace("&gt;", ">").Replace("&lt;", "<");


                XmlAttribute instanceIdAttribute = node.Attributes["InstanceID"];
                if (instanceIdAttribute == null || String.IsNullOrEmpty(instanceIdAttribute.Value))
                {
                    throw new SyntaxException("Could not locate the 'InstanceID' attribute on an 'Instance' element");
                }
                int instanceId = -1;
                // InstanceID must be a plain Int32; text such as "abc" or a value beyond Int32
                // range fails here, with the raw text in the message.
                if (!Int32.TryParse(instanceIdAttribute.Value, out instanceId))
                {
                    throw new SyntaxException(String.Format("Could not parse the 'InstanceID' attribute ({0}) on an 'Instance' element", instanceIdAttribute.Value));
                }

                parsedInstances.Add(new DimensionInstance(instanceName, instanceDefinition, instanceId));
            }

            return Compile(dimensionName, parsedInstances.ToArray(), overwriteExistingDimension);
        }

        /// <summary>
        /// Registers an already built dimension without compiling it; Dictionary.Add throws
        /// ArgumentException if the whitespace-free name is already cached.
        /// </summary>
        internal void Compile(Dimension dimension)
        {
            CompiledDimensions.Add(RemoveSpaces(dimension.Name), dimension);
        }

        /// <summary>
        /// Chains the conditions so that later instances are tested first. With instances A, B and
        /// a default D in that order, the result is B ? B : (A ? A : D), so when both A and B
        /// match, B wins.
        /// </summary>
        private static Expression BuildConditional(DimensionInstance[] definitions)
        {
            // Instances with a null Expression are defaults and stay out of the condition chain.
            DimensionInstance[] conditionals = definitions.Where(def => def.Expression != null).ToArray();

            Expression conditional = null;
            for (int i = 0; i < conditionals.Length; i++)
            {
                if (conditional == null)
                {
                    // The innermost fallback comes from Single, which throws unless exactly one
                    // instance has a null Expression; Compile reports that as a general syntax
                    // error.
                    conditional = Expression.Condition(conditionals[i].Expression,
                                                       Expression.Constant(conditionals[i]),
                                                       Expression.Constant(definitions.Single(def => def.Expression == null)));
                }
                else
                {
                    conditional = Expression.Condition(conditionals[i].Expression, Expression.Constant(conditionals[i]), conditional);
                }
            }
            // Stays null when no instance has a condition.
            return conditional;
        }

        /// <summary>
        /// Turns one definition into a boolean expression. For "[HourofDay] &gt; 4 AND ([HourofDay]
        /// &lt; 20)", formatting removal gives "HourofDay&gt;4AND(HourofDay&lt;20)". The groups,
        /// ordered by length, are "HourofDay&lt;20" and "HourofDay&gt;4", and simplification gives
        /// "{1}AND({0})". BuildExpression turns the bracketed "{0}" into placeholder {2} and
        /// returns AndAlso of entries 1 and 2.
        /// </summary>
        private Expression BuildCompoundExpression(string expressionString)
        {
            // Checked on the raw text, before RemoveFormatting strips the square brackets and the
            // space out of the marker.
            if (DefaultInstanceName.Equals(expressionString))
            {
                return null;
            }

            expressionString = RemoveFormatting(expressionString);

            List<string> groups = ExtractStatementGroups(expressionString);
            // Each distinct text needs only one placeholder, since Replace substitutes every
            // occurrence at once.
            groups = groups.Distinct().ToList();
            // Sort them from LongestLength to ShortestLength
            groups.Sort((a, b) => b.Length.CompareTo(a.Length));

            // Longest groups are replaced first so a shorter group cannot eat part of a longer
            // one; with "Hour<2" and "Hour<20", replacing the short one first would leave "{1}0"
            // where the long one stood.
            expressionString = SimplifyStatements(expressionString, groups);


            var innerExpressions = new List<Expression>();
            // Groups are built in order, so while no group itself holds brackets, the expression
            // for group i sits at index i, matching its {i} placeholder.
            for (int i = 0; i < groups.Count; i++)
            {
                innerExpressions.Add(BuildExpression(groups[i], innerExpressions));
            }

            // The simplified text is mostly placeholders joined by AND/OR, possibly still wrapped
            // in brackets.
            return BuildExpression(expressionString, innerExpressions);
        }

        /// <summary>
        /// Builds one boolean expression from text whose operands may be {n} placeholders into
        /// innerExpressions. Bracketed parts are resolved first, one top-level pair per recursion.
        /// The flat text is then split on AND/OR and folded left to right with no precedence, so "a
        /// OR b AND c" means (a OR b) AND c.
        /// </summary>
        private Expression BuildExpression(string expressionString, List<Expression> innerExpressions)
        {
            // At this point, we should return only one single expression, if not them there's something wrong!
            if (expressionString.Contains('(') || expressionString.Contains(')'))
            {
                // Scans for the first complete top-level bracket pair.
                int bracketCount = 0;
                int startIndex = -1;
                for (int i = 0; i < expressionString.Length; i++)
                {
                    char c = expressionString[i];
                    if (c == '(')
                    {
                        if (bracketCount == 0)
                        {
                            startIndex = i + 1;
                        }
                        bracketCount++;
                    }
                    else if (c == ')')
                    {
                        if (bracketCount == 1)
                        {
                            // Text strictly between the outer brackets.
                            string subString = expressionString.Substring(startIndex, i - startIndex);
                            Expression subStringExpression = BuildExpression(subString, innerExpressions);
                            if (subStringExpression == null)
                            {
                                return null;
                            }
                            // The sub-result is appended, and its new index becomes the
                            // placeholder that replaces the whole bracketed span.
                            innerExpressions.Add(subStringExpression);

                            // startIndex - 1 is the position of the opening bracket and i + 1 the
                            // character after the closing one; e.g. "{1}AND({0})" becomes
                            // "{1}AND{2}" when two entries already exist.
                            expressionString = String.Format("{0}{1}{2}", expressionString.Substring(0, startIndex - 1), "{" + (innerExpressions.Count - 1) + "}", expressionString.Substring(i + 1));

                            // Recursion repeats until no bracket is left.
                            return BuildExpression(expressionString, innerExpressions);
                        }
                        // Only reached for inner closing brackets, because a closing bracket at
                        // depth one returns above.
                        bracketCount--;
                    }
                }
                // This is a fail safe to ensure that missing brackets 
                // never compile to a statement, when in fact they should fail.
                return null;
            }

            // The capturing split keeps the joins in the array: "{1}AND{2}" gives "{1}", "AND",
            // "{2}". Upper-case AND/OR split anywhere, while lower-case and/or split only between
            // a closing and an opening brace.
            string[] expressions = Regex.Split(expressionString, "(AND|OR|(?<=\\})(?i:and|or)(?=\\{))");
            var invertedExpressions = new Stack<object>();
            // Pushed in reverse so that Pop returns tokens left to right.
            for (int i = expressions.Length - 1; i >= 0; i--)
            {
                invertedExpressions.Push(expressions[i]);
            }

            // Each pass pops operand, join and operand, then pushes the combined expression back,
            // so the stack holds both strings and Expression objects.
            while (invertedExpressions.Count > 1)
            {
                Expression left = BuildOperationExpression(invertedExpressions.Pop(), innerExpressions);
                // Upper-casing lets the lower-case joins reach the AND and OR cases of
                // BuildOperationStatement.
                string op = ((string)invertedExpressions.Pop()).ToUpperInvariant();
                Expression right = BuildOperationExpression(invertedExpressions.Pop(), innerExpressions);

                Expression operationStatement = BuildOperationStatement(left, right, op);
                invertedExpressions.Push(operationStatement);
            }
            // The single remaining token, either a string or an already built expression, is the
            // result.
            return BuildOperationExpression(invertedExpressions.Pop(), innerExpressions);
        }

        /// <summary>
        /// Turns one token into an expression. An already built Expression passes through; a string
        /// is split on comparison operators into left operand, operator and right operand.
        /// </summary>
        private Expression BuildOperationExpression(object operationObj, List<Expression> innerExpressions)
        {
            string operationExpressionString = operationObj as string;
            if (operationExpressionString != null)
            {
                // The capture keeps the operator as operationParts[1], and only the first three
                // parts are used; ">=" and "<=" are listed before ">" and "<" so they match as one
                // operator.
                Regex opSearch = new Regex("(>=|<=|>|<|=|!=)");
                string[] operationParts = opSearch.Split(operationExpressionString);

                Expression left = BuildLeftExpression(operationParts[0], innerExpressions);
                if (left == null)
                {
                    // An unresolvable left operand is reported as a missing dependent dimension,
                    // with the operand text as ErrorDetail.
                    throw SyntaxException.MissingDependentDimension(operationParts[0]);
                }
                // With no operator, the operand stands alone, as a placeholder for an already
                // built boolean does.
                if (operationParts.Length == 1)
                {
                    return left;
                }

                string op = operationParts[1];
                // The right side is resolved with the left expression at hand, so the left side's
                // type can guide the parse.
                Expression right = BuildRightExpression(operationParts[2], left, innerExpressions);

                return BuildOperationStatement(left, right, op);
            }

            return (Expression)operationObj;
        }


        /// <summary>
        /// Resolves an operand in this order: {n} placeholder, exact DateTime property name,
        /// DateTimeMapping alias, cached dimension name. Null means none matched.
        /// BuildRightExpression also starts with this.
        /// </summary>
        private Expression BuildLeftExpression(string expressionString, List<Expression> innerExpressions)
        {
            // The first {digits} anywhere in the text selects the inner expression; the number
            // must be a valid index into innerExpressions.
            Match m = Regex.Match(expressionString, "{(\\d+)}");
            if (m.Success)
            {
                int innerExpressionIndex = Int32.Parse(m.Groups[1].Value);
                return innerExpressions[innerExpressionIndex];
            }

            // Type.GetProperty is case-sensitive, so "Hour" and "Month" match here but "hour"
            // falls through to the alias table.
            PropertyInfo info = typeof(DateTime).GetProperty(expressionString);
            if (info != null)
            {
                return Expression.Property(_parameterDateTime, info);
            }

            if (DateTimeMapping.ContainsKey(expressionString))
            {
                info = typeof(DateTime).GetProperty(DateTimeMapping[expressionString]);
                return Expression.Property(_parameterDateTime, info);
            }

            // A reference to another dimension becomes dimension.Evaluate(date).InstanceId, an
            // int, so comparisons against it work on instance IDs; the referenced dimension is
            // captured as a constant at build time.
            if (CompiledDimensions.ContainsKey(expressionString))
            {
                return
                    Expression.Property(
                        Expression.Call(Expression.Constant(CompiledDimensions[expressionString]), 
                        typeof(Dimension).GetMethod("Evaluate", new[] {typeof(DateTime)}), 
                        new Expression[] { _parameterDateTime }),
                        typeof(DimensionInstance).GetProperty("InstanceId"));
            }

            // If there's no innerExpression that can be found for the "left" expression, then the 'left' dimension
            // doesn't exist, and thus this cannot be properly evaluated.
            return null;
        }

        /// <summary>
        /// Resolves the right operand by trying, in turn: a left operand, an Int32, an enum member
        /// of the left side's type, a month name, an instance name of the referenced dimension.
        /// Failing those, a string constant when the left side is not a member access or is a
        /// string.
        /// </summary>
        private Expression BuildRightExpression(string expressionString, Expression leftExpression, List<Expression> innerExpressions)
        {
            Expression right = BuildLeftExpression(expressionString, innerExpressions);
            if (right != null)
            {
                return right;
            }
            int tryInt32 = -1;
            // Numbers become int constants, matching int properties such as Hour or a dimension's
            // InstanceId.
            if (Int32.TryParse(expressionString, out tryInt32))
            {
                return Expression.Constant(tryInt32);
            }

            if (leftExpression.Type.IsEnum)
            {
                // E.g. "DayofWeek=Monday" parses "Monday" against DayOfWeek; this Enum.Parse
                // overload is case-sensitive and throws on an unknown name.
                return Expression.Constant(Enum.Parse(leftExpression.Type, expressionString));
            }

            MemberExpression memberExpression = leftExpression as MemberExpression;
            if (memberExpression != null && memberExpression.Type != typeof(String))
            {
                // Month names use the invariant culture: "March" is at index 2, giving 3. An
                // unknown name gives -1 + 1 = 0, which no month equals.
                if (memberExpression.Member.Name.Equals("Month"))
                {
                    return Expression.Constant(Array.IndexOf(System.Globalization.DateTimeFormatInfo.InvariantInfo.MonthNames, expressionString) + 1);
                }
                // Otherwise the left side is expected to be InstanceId over the Evaluate call from
                // BuildLeftExpression, so the dimension is read from the call's constant target.
                // For other member accesses the cast yields null, and the resulting exception
                // becomes a general syntax error in Compile.
                MethodCallExpression callExpression = memberExpression.Expression as MethodCallExpression;
                Dimension dimension = (callExpression.Object as ConstantExpression).Value as Dimension;
                // Instance names are compared with spaces removed, matching the space-free
                // definition text; Single throws unless exactly one instance matches.
                return Expression.Constant( 
                        dimension.Instances.Single(inst => RemoveSpaces(inst.Name).Equals(expressionString))
                        .InstanceId);
            }
            // The operand is kept as text.
            return Expression.Constant(expressionString);
        }

        /// <summary>
        /// Maps an operator token to its LINQ expression node, with AND and OR short-circuiting.
        /// Operand types must agree, or the Expression factory throws, which Compile reports as a
        /// general syntax error.
        /// </summary>
        private static Expression BuildOperationStatement(Expression left, Expression right, string @operator)
        {
            switch (@operator)
            {
                case ">":
                    return Expression.GreaterThan(left, right);
                case ">=":
                    return Expression.GreaterThanOrEqual(left, right);
                case "<":
                    return Expression.LessThan(left, right);
                case "<=":
                    return Expression.LessThanOrEqual(left, right);
                case "=":
                    return Expression.Equal(left, right);
                case "!=":
                    return Expression.NotEqual(left, right);
                case "AND":
                    return Expression.AndAlso(left, right);
                case "OR":
                    return Expression.OrElse(left, right);
                default:
                    throw SyntaxException.UnknownOperator(@operator);
            }
        }

        /// <summary>
        /// Ensures basic compilation requirements are what they are, to make the compile method smaller. 
        /// </summary>
        private static void QuickFailCheck(DimensionInstance[] instances)
        {
            // Rejects an empty array.
            if (instances.Length == 0 || instances == null)
            {
                throw new ArgumentException("Array cannot be empty or null.", "instances");
            }

            // Comparing the count with the number of distinct IDs finds duplicates; for IDs 1, 2,
            // 2, 3, 3 the error detail becomes "2,3".
            if (instances.Length != instances.Select(inst => inst.InstanceId).Distinct().Count())
            {
                throw SyntaxException.DuplicateInstanceId(instances.GroupBy(i => i.InstanceId).Where(g => g.Count() > 1).Select(g => g.Key).ToArray());
            }

            // Only containment is checked here; BuildCompoundExpression treats an instance as the
            // default only when its whole definition equals the marker.
            if (!instances.Any(inst => inst.Definition.Contains(DefaultInstanceName)))
            {
                throw SyntaxException.MissingDefaultInstance();
            }
        }

        /// <summary>
        /// Given a list of subexpressions, and a dimension definition, simplify the dimension to self contained units.
        /// E.g. (Minutes &lt; 30) to {1}
        /// </summary>
        private static string SimplifyStatements(string expressionString, List<string> groups)
        {
            // Placeholder text is {i}; the doubled braces in the format string are escapes.
            for (int i = 0; i < groups.Count; i++)
            {
                expressionString = expressionString.Replace(groups[i], String.Format("{{{0}}}", i));
            }
            return expressionString;
        }

        /// <summary>
        /// Splits a formatted definition into statement texts for placeholder replacement. A
        /// top-level bracket pair without nested brackets yields its contents, and one with nested
        /// brackets is split again recursively. Text before a group or after the last one is kept
        /// once stripped of a leading or trailing AND/OR. E.g. "Hour&gt;4AND(Hour&lt;20)" yields
        /// "Hour&gt;4" and "Hour&lt;20", and text with no brackets comes back as one group.
        /// </summary>
        private static List<string> ExtractStatementGroups(string expressionString)
        {
            var groups = new List<string>();
            // Empty input gives an empty list.
            if (String.IsNullOrEmpty(expressionString))
            {
                return groups;
            }

            try
            {
                int bracketCount = 0;
                int innerBracketCount = 0;
                int startIndex = -1;
                int endIndex = 0;

                string tempString;
                for (int i = 0; i < expressionString.Length; i++)
                {
                    char c = expressionString[i];
                    if (c == '(')
                    {
                        if (bracketCount == 0)
                        {
                            // If it's == 0, then and it's not the start index, there was an expression that exists in between expressions
                            // which "starts" this subexpression.  I am silently breaking the sub expression from it's parentheses grouping.
                            // technically, "concentrtr & (blah blah blah" isn't a full group by itself, however it might be the first half
                            // of a conditional  e.g. "(concentration & (blah blah blah))"  but I do not want to handle this right here.
                            if (i != endIndex)
                            {
                                // Expression passed in the AND/OR
                                tempString = expressionString.Substring(endIndex, i - endIndex);
                                tempString = RemoveTrailingLeadingAndOr(tempString);
                                if (!String.IsNullOrEmpty(tempString))
                                {
                                    groups.Add(tempString);
                                }
                                // endIndex moves to the bracket, so this leading text is not
                                // collected again.
                                endIndex = i;
                            }

                            // Contents start just after the opening bracket.
                            startIndex = i + 1;
                        }
                        else
                        {
                            // There are inner brackets, we don't want to report on the outside scale
                            innerBracketCount++;
                        }
                        bracketCount++;
                    }
                    else if (c == ')')
                    {
                        // Closes a top-level group that held nested brackets: its contents are
                        // split again, and the nested groups are added instead of the whole.
                        if (bracketCount == 1 && innerBracketCount > 0)
                        {
                            tempString = expressionString.Substring(startIndex, i - startIndex);
                            List<string> subGroups = ExtractStatementGroups(tempString);
                            groups.AddRange(subGroups);
                            innerBracketCount = 0;
                            // The next leftover text starts after this closing bracket.
                            endIndex = i + 1;
                        }
                        else if (bracketCount == 1 && innerBracketCount == 0)
                        {
                            // Account for the plus one difference between SubString(start,length).
                            tempString = expressionString.Substring(startIndex, (i - startIndex));
                            // A flat top-level group is added whole, without its brackets.
                            groups.Add(tempString);
                            endIndex = i + 1;
                        }

                        // The moment we've added the last substring, make sure we increment our seeker so we can finish off 
                        // any lefover text.

                        bracketCount--;
                    }
                }
                // Any non-zero depth at the end, whether from an unclosed bracket or an unmatched
                // closing one, raises MissingClosingBracket.
                if (bracketCount != 0)
                {
                    throw SyntaxException.MissingClosingBracket();
                }

                // checks for trailing chars from the end of the string, e.g. 'HourOfDay > 4 & (HourOfDay < 20)'
                // would leave ' & ' if it's not handled.
                if (endIndex < expressionString.Length - 1)
                {
                    // Collects the text after the last group.
                    tempString = expressionString.Substring(endIndex, expressionString.Length - endIndex);
                    tempString = RemoveTrailingLeadingAndOr(tempString);
                    if (!String.IsNullOrEmpty(tempString))
                    {
                        groups.Add(tempString);
                    }
                }
                return groups;
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException raised during the scan is reported as a missing
                // opening bracket.
                throw SyntaxException.MissingOpeningBracket();
            }
        }

        /// <summary>
        /// Given an expression string, strip out all text formatting (spaces, brackets, etc.)
        /// </summary>
        private static string RemoveFormatting(string expressionString)
        {
            // Removes every whitespace run and all square brackets, so "[Hour of Day] > 4" becomes
            // "HourofDay>4"; this is why BuildCompoundExpression checks the default marker before
            // formatting.
            expressionString = RemoveSpaces(expressionString)
                .Replace("[", string.Empty)
                .Replace("]", string.Empty);

            return expressionString;
        }

        /// <summary>
        /// Given an expression, remove and trailing or leading "AND" or "OR" text.
        /// </summary>
        private static string RemoveTrailingLeadingAndOr(string expressionString)
        {
            // A token that is only a join becomes empty, and callers then skip it.
            if (expressionString.Equals("AND", StringComparison.InvariantCultureIgnoreCase) ||
                expressionString.Equals("OR", StringComparison.InvariantCultureIgnoreCase))
            {
                expressionString = string.Empty;
            }
            else
            {
                // Strips at most one leading and one trailing AND, then one leading and one
                // trailing OR, case-insensitively; "ANDHour>4" becomes "Hour>4".
                if (expressionString.StartsWith("AND", StringComparison.InvariantCultureIgnoreCase))
                {
                    expressionString = expressionString.Substring(3, expressionString.Length - 3);
                }
                if (expressionString.EndsWith("AND", StringComparison.InvariantCultureIgnoreCase))
                {
                    expressionString = expressionString.Substring(0, expressionString.Length - 3);
                }
                if (expressionString.StartsWith("OR", StringComparison.InvariantCultureIgnoreCase))
                {
                    expressionString = expressionString.Substring(2, expressionString.Length - 2);
                }
                if (expressionString.EndsWith("OR", StringComparison.InvariantCultureIgnoreCase))
                {
                    expressionString = expressionString.Substring(0, expressionString.Length - 2);
                }
            }
            return expressionString;
        }

        /// <summary>
        /// Removes all whitespace runs; used for cache keys and for matching instance names.
        /// </summary>
        private static string RemoveSpaces(string str)
        {
            return Regex.Replace(str, "\\s+", string.Empty);
        }
    }
}
