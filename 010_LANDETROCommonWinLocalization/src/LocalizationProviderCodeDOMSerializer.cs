/*
 * Writes designer code for a LocalizationProvider by letting its base type's serializer produce
 * the usual statements, then appending a call that passes the containing form to the component's
 * AddForm; deserializing is left wholly to that base serializer.
 */
using System.ComponentModel.Design.Serialization;
using System.CodeDom;
using System.ComponentModel;

namespace LANDETRO.Common.Win.Localization
{
    public class LocalizationProviderCodeDOMSerializer : CodeDomSerializer
    {
        public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
        {
            CodeDomSerializer baseClassSerializer =
                (CodeDomSerializer)manager.GetSerializer(
                typeof(LocalizationProvider).BaseType,
                typeof(CodeDomSerializer));

            return baseClassSerializer.Deserialize(manager, codeObject);
        }

        public override object Serialize(IDesignerSerializationManager manager, object value)
        {
            CodeDomSerializer baseClassSerializer =
              (CodeDomSerializer)manager.GetSerializer(typeof(LocalizationProvider).BaseType,
                        typeof(CodeDomSerializer));

            // The field name below comes from the component's design-time site, so Site must be
            // set.
            CodeStatementCollection statements = (CodeStatementCollection)baseClassSerializer.Serialize(manager, value);

            //set variables
            string variableName = ((Component)value).Site.Name;

            //write comments
            if (statements.Count <= 2)
            {
                // With two or fewer statements, blank comment lines frame the site name as a
                // marker.
                statements.Add(new CodeCommentStatement(""));
                statements.Add(new CodeCommentStatement(variableName));
                statements.Add(new CodeCommentStatement(""));
            }

            CodeExpression expressiond;
            // Builds this.<site name>.AddForm(this), so the generated code hands the designed form
            // to the component.
            expressiond = new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), variableName), "AddForm", new CodeThisReferenceExpression());
            // The expression is wrapped as a statement and placed after the base statements.
            statements.Add(expressiond);

            return statements;
        }
    }
}
