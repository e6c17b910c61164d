/*
 * Edits the retention rules of the first policy in a CSRetention and serializes them as XML. Rules
 * are kept in ascending Priority order: GetRules sorts them in place and returns a list copy, and
 * the update, delete and move methods work on that order before writing an array back. A rule's
 * condition is handled as a normalized tree, an AND root of OR groups each holding simple
 * conditions on one property; BuildFullTree produces it, AddCondition and ClearConditions edit it,
 * ReduceTree collapses it and PopulateSummary renders it as text. RuleHolder and
 * RetentionPolicyNameList wrap one rule or a list of rule descriptions for XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using BradaTro.CS;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using Action = BradaTro.CS.Action;

[Serializable]
[XmlRoot("RetentionSettings",Namespace="http://www.landetro.com/bradatro",IsNullable=false)]
public class RetentionBL
{
    #region Fields
    /// <summary>
    /// Wrapped retention settings; the methods here only ever read or write Policies[0].
    /// </summary>
    private CSRetention retention = null;
    #endregion

    #region Properties
    public CSRetention Retention
    {
        get { return retention; }
        set { retention = value; }
    }
    /// <summary>
    /// Shortcut to the first policy's rule array: it reads null, and writes are dropped, when there
    /// is no retention object or no policy. It hands out the stored array itself, so changes to its
    /// elements change the policy.
    /// </summary>
    private Rule[] Rules
    {
        get
        {
            if (this.retention == null)               
                return null;

            if (this.retention.Policies == null || this.retention.Policies.Length == 0)              
                return null;
                    
            return this.retention.Policies[0].Rules;
        }
        set
        {
            if (this.retention == null)
                return;

            if (this.retention.Policies == null || this.retention.Policies.Length == 0)
                return;

            this.retention.Policies[0].Rules = value;
        }
    }
    #endregion

    #region Constructors
    public RetentionBL()
	{
	}
    
    public RetentionBL(CSRetention source)
    {
        this.retention = source;
    }
    #endregion

    #region Retention utility functions

    /// <summary>
    /// Array.Sort reorders the very array the getter returned, so the policy's rules are sorted in
    /// place; the assignment stores that same array back.
    /// </summary>
    private void Sort()
    {
        Rule[] rules = this.Rules;
        Array.Sort(rules, new RulesComparer());
        this.Rules = rules;
    }

    /// <summary>
    /// Counts rules with Enabled set in the first policy; returns 0 when there are no rules or no
    /// policy.
    /// </summary>
    public int GetNumberOfEnabledPolicies()
    {
        int cnt = 0;

        if (this.Rules != null && this.retention.Policies.Length > 0)
        {
            foreach (Rule rule in this.retention.Policies[0].Rules)
            {
                if (rule.Enabled)
                    cnt += 1;
            }
        }

        return cnt;
    }

    /// <summary>
    /// Sorts the stored rules by priority, then returns a new list over them. Adding or removing
    /// list items leaves the policy untouched until an array is assigned back, though the Rule
    /// objects themselves are shared. Returns null when there are no rules.
    /// </summary>
    public List<Rule> GetRules()
    {
        if (this.Rules != null)
        {
            this.Sort();

            List<Rule> list = new List<Rule>(this.retention.Policies[0].Rules);

            return list;
        }
        else
            return null;
    }   

    /// <summary>
    /// A rule whose Guid already exists replaces the entry at the index FindByGuid reports, which
    /// matches this list because both come from the same sorted order; otherwise the rule is
    /// appended. Re-sorting places it by its own Priority before the array is written back.
    /// </summary>
    public void UpdateRule(Rule newRule)
    {
        List<Rule> rules = this.GetRules();

        int i = this.FindByGuid(newRule.Guid);
        if (i != -1)
        {
            rules[i] = newRule;            
        }
        else //new rule
        {
            rules.Add(newRule);
        }

        rules.Sort(new RulesComparer());

        //change back to array
        this.Rules = rules.ToArray();       
    }

    /// <summary>
    /// After removing the rule at sorted index i, priorities above i + 1 drop by one: with
    /// priorities 1, 2, 3, 4 and the rule at index 1 deleted, the rest go from 1, 3, 4 to 1, 2, 3.
    /// An unknown guid changes nothing.
    /// </summary>
    public void DeleteRule(string guid)
    {
        List<Rule> rules = this.GetRules();

        int i = this.FindByGuid(guid);
        if (i != -1)
        {
            rules.RemoveAt(i);

            for (int j = 0; j < rules.Count; j++)
            {
                if(rules[j].Priority > i + 1)
                    rules[j].Priority -= 1;
            }
            rules.Sort(new RulesComparer());
            this.Rules = rules.ToArray();
        }
    }

    /// <summary>
    /// Returns the rule's position in priority order, comparing Guids without regard to case, or -1
    /// when none matches. It also sorts the stored rules, through GetRules.
    /// </summary>
    public int FindByGuid(string guid)
    {
        List<Rule> rules = this.GetRules();

        for (int i = 0; i < rules.Count; i++)
        {
            if (rules[i].Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
            {
                return i;
            }
        }
        //not found
        return -1;
    }

    /// <summary>
    /// Swaps priority with the rule just before it by adding one to the earlier rule and
    /// subtracting one from this one: with priorities 1, 2, 3 and the third rule moved up, they
    /// become 1, 3, 2. The first rule (the loop starts at 1) and an unknown guid change nothing.
    /// The array is not re-sorted until the next Sort.
    /// </summary>
    public void MoveRuleUp(string guid)
    {
        if (this.Rules == null) return;

        this.Sort();

        for (int i = 1; i < this.Rules.Length; i++)
        {
            if (this.Rules[i].Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
            {
                this.Rules[i - 1].Priority += 1;
                this.Rules[i].Priority -= 1;
                return;
            }
        }
    }

    /// <summary>
    /// Mirror of MoveRuleUp against the following rule; the last rule cannot move down, because the
    /// loop stops one short of the end.
    /// </summary>
    public void MoveRuleDown(string guid)
    {
        if (this.Rules == null) return;

        this.Sort();

        for (int i = 0; i < this.Rules.Length - 1; i++)
        {
            if (this.Rules[i].Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
            {
                this.Rules[i].Priority += 1;
                this.Rules[i + 1].Priority -= 1;
                return;
            }
        }
    }

    /// <summary>
    /// A value wrapped in braces is treated as a user id: the braces are stripped, the user is
    /// looked up, and the result is shown as "DisplayName (Name)" with line breaks turned into
    /// spaces. Other values are returned as given. A failed lookup is swallowed and yields an empty
    /// string. The call context is disposed in every case.
    /// </summary>
    public string DisplayName(string value)
    {
        string name = string.Empty;

        AdaInformation adaInfo = new AdaInformation();
        AdaCallContext ac = AdaCallContext.Enter(false);
        try
        {
            if (value.StartsWith("{") && value.EndsWith("}"))
            {
                try
                {
                    AdaIdentity ident = adaInfo.GetUserByID(value.Substring(1, value.Length - 2));
                    name = string.Format("{0} ({1})", ident.DisplayName, ident.Name).Replace('\r', ' ').Replace('\n', ' ');
                }
                catch (Exception) { }
            }
            else
                name = value;
        }
        finally
        {
            if (ac != null)
                ac.Dispose();
        }

        return name;
    }

    /// <summary>
    /// Strips one asterisk from each end, so "*tax*" becomes "tax". The single character "*" passes
    /// both tests, but Substring(1, -1) throws, so it is returned unchanged; a null value, whose
    /// StartsWith call throws, is also returned as is.
    /// </summary>
    public string DisplayKeyword(string value)
    {
        try
        {
            if (value.StartsWith("*") && value.EndsWith("*"))
            {
                return value.Substring(1, value.Length - 2);
            }
        }
        catch (Exception)
        {
        }
        return value;
    }

    /// <summary>
    /// Finds the OR group holding conditions on the given property and returns its children as
    /// simple conditions; a property with no group gives an empty list. It works on the normalized
    /// tree, so a rule whose condition is a single simple condition is handled too.
    /// </summary>
    public List<SimpleCondition> GetConditions(PropertyType type, Rule ruleConfig)
    {
        ComplexCondition tree = BuildFullTree(ruleConfig.Condition); //build the full tree of the retention policy

        ComplexCondition parent = FindParentProperty(tree, type); //get the pointer to the parent complex condition if the property type is found

        if (parent == null) return new List<SimpleCondition>(0); //condition not present in the policy

        List<SimpleCondition> list = new List<SimpleCondition>();

        foreach (Condition cond in parent.Conditions)
        {
            SimpleCondition value = (SimpleCondition)cond;
            
            if (value != null)
                list.Add(value);            
        }
       
        return list;
    }

    /// <summary>
    /// Returns the first action of the requested type, or null when the rule has no action of that
    /// type or no actions at all.
    /// </summary>
    public Action GetAction(ActionType type, Rule ruleConfig)
    {
        if (ruleConfig.Actions == null) return null;

        foreach (Action a in ruleConfig.Actions)
        {
            if (a.Type == type)
            {
                return a;
            }
        }

        return null;
    }

    public void AddAction(Action value, ref Rule ruleConfig)
    {
        List<Action> actions = this.GetActions(ruleConfig);
        for (int i = 0; i < actions.Count; i++)
        {
            if (actions[i].Type == value.Type)
            {
                actions.RemoveAt(i);
                i++;
            }
        }
        ruleConfig.AddAction(value);
    }

    /// <summary>
    /// Leaves an empty array rather than null, so GetActions and GetAction see no actions.
    /// </summary>
    public void ClearActions(ref Rule ruleConfig)
    {
        ruleConfig.Actions = new Action[0];
    }

    /// <summary>
    /// Returns a new list copied from the rule's actions, or an empty list when Actions is null.
    /// </summary>
    public List<Action> GetActions(Rule ruleConfig)
    {
        if (ruleConfig.Actions != null)
        {
            return new List<Action>(ruleConfig.Actions);
        }
        return new List<Action>();
    }

    /// <summary>
    /// A value on a property that already has a group is ORed into that group; a new property gets
    /// its own OR group under the AND root. Assigning the tree back is needed because BuildFullTree
    /// may have built a new root instead of returning the rule's own.
    /// </summary>
    public void AddCondition(PropertyType property, OperatorType operation, string value, ref Rule ruleConfig)
    {
        ComplexCondition tree = BuildFullTree(ruleConfig.Condition);

        ComplexCondition parent = FindParentProperty(tree, property); //get the pointer to the parent complex condition if the property type is found

        if (parent == null)
        {
            parent = new ComplexCondition(OperandType.OR);
            parent.AddCondition(new SimpleCondition(property, operation, value));
            tree.AddCondition(parent);
        }
        else
            parent.AddCondition(new SimpleCondition(property, operation, value));

        ruleConfig.Condition = tree;
    }

    /// <summary>
    /// Removes the whole OR group for the property from the AND root and keeps the other groups.
    /// The normalized tree is stored even when nothing was removed, so a simple-condition root
    /// comes back wrapped as AND(OR(condition)).
    /// </summary>
    public void ClearConditions(PropertyType type, ref Rule ruleConfig)
    {
        ComplexCondition tree = BuildFullTree(ruleConfig.Condition);
        ComplexCondition parent = FindParentProperty(tree, type);

        if (parent != null)
        {
            List<Condition> list = new List<Condition>(tree.Conditions);

            list.Remove(parent);

            tree.Conditions = list.ToArray();           
        }
        ruleConfig.Condition = tree;
    }

    /// <summary>
    /// Normalizes any condition into an AND root of OR groups. No condition gives an empty AND; a
    /// simple condition c gives AND(OR(c)); an AND root is returned as the same object, so later
    /// edits change the rule directly; any other complex root is placed under a new AND.
    /// </summary>
    public ComplexCondition BuildFullTree(Condition oldRoot)
    {        
        SimpleCondition simpleCondition = oldRoot as SimpleCondition; //this is possible if the operator is 'e'

        ComplexCondition oldComplex = oldRoot as ComplexCondition; //this is possible if the operator is 'a' or 'o'
        
        if (oldComplex == null && simpleCondition == null) //tree wasn't initialized yet
            return new ComplexCondition(OperandType.AND); 

        ComplexCondition parentComplex;

        if (simpleCondition != null) //we have an 'e' type operator at the root
        {
            //build ( p_e )                        
            oldComplex = new ComplexCondition(OperandType.OR);
            oldComplex.AddCondition(simpleCondition);

            parentComplex = new ComplexCondition(OperandType.AND);
            parentComplex.AddCondition(oldComplex);
            return parentComplex;            
        }

        if (oldComplex.Operand == OperandType.AND) //root is always AND and we have one nested here
            return oldComplex; //return him

        //move the old root down one level, as a new AND root
        parentComplex = new ComplexCondition(OperandType.AND);
        parentComplex.AddCondition(oldComplex);

        return parentComplex;
    }

    /// <summary>
    /// Undoes the normalization where the shape allows. A non-complex input comes back as is, or
    /// null when it is neither type; a non-AND root is returned untouched; an empty AND gives null.
    /// For a one-child AND, AND(OR(c)) with c simple gives c, AND(OR()) gives null, an OR with
    /// several children is returned without its AND, and other shapes keep the AND. With more
    /// children, empty complex children are dropped and the AND is kept.
    /// </summary>
    public Condition ReduceTree(Condition cond)
    {
        ComplexCondition parent = cond as ComplexCondition;

        if (parent == null)
        {
            SimpleCondition simpleCond = cond as SimpleCondition;
            if (simpleCond == null) //no conditions
                return null;

            return simpleCond; //return the reference of the sp_e
        }

        if (parent.Operand != OperandType.AND)
            return parent; //this is not the parent... don't alter (await for the caller's decision)

        if (parent.Conditions.Length == 0) //the condition is null... the parent AND with 0 childs doesn't make any sense 
            return null;
            
        if (parent.Conditions.Length == 1) //check if this an empty ')and(' clause
        {
            ComplexCondition childComplex = parent.Conditions[0] as ComplexCondition;
            if (childComplex == null)
                return parent;

            if(childComplex.Operand == OperandType.AND)
                return parent;

            if (childComplex.Conditions.Length == 0)
                return null;

            if (childComplex.Conditions.Length == 1) //return the simple condition only
            {
                SimpleCondition simpleCond = childComplex.Conditions[0] as SimpleCondition;
                if (simpleCond != null)
                    return simpleCond;

                return parent;
            }
            
            return childComplex;
        }

        //remove possible empty conditions from the parent (loop in reverse to avoid index problems)
        List<Condition> list = new List<Condition>(parent.Conditions);
        for (int i = list.Count - 1; i >= 0; i--)
        {
            ComplexCondition cc = list[i] as ComplexCondition;
            if(cc != null)
                if (cc.Conditions.Length == 0)
                    list.RemoveAt(i);
        }

        parent.Conditions = list.ToArray();
        return parent;
    }

    /// <summary>
    /// Only the first child of each complex child is checked, so a group is recognised by the
    /// property of its first simple condition; empty groups are skipped, the first match wins, and
    /// null is returned when none match.
    /// </summary>
    public ComplexCondition FindParentProperty(ComplexCondition root, PropertyType type)
    {
        ComplexCondition parent = null;

        foreach (Condition cond in root.Conditions)
        {
            //if cast is not null, this is a ')or(' type clause (we discard the ')o(' at this point
            ComplexCondition complexCond = cond as ComplexCondition;
            
            if (complexCond != null && complexCond.Conditions.Length != 0)
            {
                SimpleCondition simpleCond = complexCond.Conditions[0] as SimpleCondition;

                if (simpleCond != null && simpleCond.Property == type)
                {
                    parent = complexCond;
                    break;
                }
            }
        }

        return parent;
    }

    /// <summary>
    /// Builds an HTML fragment: a bold retention-period line when the first action has a positive
    /// RetentionPeriod, then the subject, body, sender and recipient conditions in that order.
    /// Values of one property are joined with the FormatOR resource, and before each later property
    /// FormatAND is applied to the text so far whenever an earlier property was present. Keywords
    /// lose their surrounding asterisks and sender or recipient ids become user names. Returns null
    /// when there is neither a period nor a condition.
    /// </summary>
    public string PopulateSummary(Rule rule)
    {
        string summaryString = null;
        List<SimpleCondition> subjectConditions = this.GetConditions(PropertyType.Subject, rule);
        List<SimpleCondition> contentConditions = this.GetConditions(PropertyType.Body, rule);
        List<SimpleCondition> senderConditions = this.GetConditions(PropertyType.Sender, rule);
        List<SimpleCondition> recipientConditions = this.GetConditions(PropertyType.Recipient, rule);

        // Looking up the type of the first action returns the first action of that type, which is
        // that first action itself.
        Action action = (rule.Actions != null && rule.Actions.Length > 0) ? this.GetAction(rule.Actions[0].Type, rule) : null;      

        LANDETRO.Common.Web.Localization.StringsProvider strProvider = new LANDETRO.Common.Web.Localization.StringsProvider();
        strProvider.BeginInit();
        strProvider.EndInit();

        if (action != null && action.RetentionPeriod > 0)
            summaryString = string.Format("<b>{0}</b><br/><br/>",string.Format(strProvider.GetString("/ret_review_ascx..conditionsDaysFormat"),action.RetentionPeriod));
        

        if (subjectConditions.Count != 0)
        {
            for (int i = 0; i < subjectConditions.Count; i++)
            {
                if (i == 0)
                {
                    summaryString = string.Format("{0}" + strProvider.GetString("/common_policy..SubjectContains") + "' {1}'", summaryString, this.DisplayKeyword(subjectConditions[i].Value));
                }
                else
                {
                    summaryString = string.Format(strProvider.GetString("/common_policy..FormatOR"), summaryString, this.DisplayKeyword(subjectConditions[i].Value));
                }
            }
        }

        if (contentConditions.Count > 0 && subjectConditions.Count > 0)
            summaryString = string.Format(strProvider.GetString("/common_policy..FormatAND"), summaryString);

        if (contentConditions.Count != 0)
        {
            for (int i = 0; i < contentConditions.Count; i++)
            {
                if (i == 0)
                {
                    summaryString = string.Format("{0}" + strProvider.GetString("/common_policy..BodyContains") + " '{1}'", summaryString, this.DisplayKeyword(contentConditions[i].Value));
                }
                else
                {
                    summaryString = string.Format(strProvider.GetString("/common_policy..FormatOR"), summaryString, this.DisplayKeyword(contentConditions[i].Value));
                }
            }
        }

        // && binds tighter than ||, so this reads as (sender and body) or (subject and sender).
        if (senderConditions.Count > 0 && contentConditions.Count > 0 || subjectConditions.Count > 0 && senderConditions.Count > 0)
            summaryString = string.Format(strProvider.GetString("/common_policy..FormatAND"), summaryString);
        

        if (senderConditions.Count != 0)
        {
            summaryString = string.Format("{0}{1}", summaryString, (senderConditions.Count == 1) ? strProvider.GetString("/common_policy..SenderIs") : strProvider.GetString("/common_policy..SenderIsEither"));//is/is either
            for (int i = 0; i < senderConditions.Count; i++)
            {
                if (i == 0)
                {
                    summaryString = string.Format("{0} '{1}'", summaryString, this.DisplayName(senderConditions[i].Value));
                }
                else
                {
                    summaryString = string.Format(strProvider.GetString("/common_policy..FormatOR"), summaryString, this.DisplayName(senderConditions[i].Value));
                }
            }
        }

        if (recipientConditions.Count > 0 && senderConditions.Count > 0 || recipientConditions.Count > 0 && contentConditions.Count > 0 || recipientConditions.Count > 0 && subjectConditions.Count > 0)
            summaryString = string.Format(strProvider.GetString("/common_policy..FormatAND"), summaryString);
        

        if (recipientConditions.Count != 0)
        {
            summaryString = string.Format("{0}{1}", summaryString, (recipientConditions.Count == 1) ? strProvider.GetString("/common_policy..RecipientIs") : strProvider.GetString("/common_policy..RecipientIsEither"));//is/is either
            for (int i = 0; i < recipientConditions.Count; i++)
            {
                if (i == 0)
                {
                    summaryString = string.Format("{0} '{1}'", summaryString, this.DisplayName(recipientConditions[i].Value));
                }
                else
                {
                    summaryString = string.Format(strProvider.GetString("/common_policy..FormatOR"), summaryString, this.DisplayName(recipientConditions[i].Value));
                }
            }
        }

        return summaryString;
    }

    #endregion

    /// <summary>
    /// Reads a bare Rule element in the given namespace, not one wrapped in a RuleHolder.
    /// XmlResolver is null, so no external resources are resolved while parsing.
    /// </summary>
    public Rule LoadRuleXml(string source)
    {
        XmlSerializer ser = new XmlSerializer(typeof(Rule), "http://www.landetro.com/bradatro");
        StringReader reader = null;
        try
        {
            reader = new StringReader(source);
            XmlTextReader xmlReader = new XmlTextReader(reader);
            xmlReader.XmlResolver = null;
            
            //Deserialize Rule element
            return (Rule)ser.Deserialize(xmlReader);
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }
    }

    #region Serializing Deserializing

    /// <summary>
    /// Serializes the whole object, whose Retention property carries the settings, under the
    /// RetentionSettings root element.
    /// </summary>
    public static string SaveXml(RetentionBL source)
    {
        XmlSerializer ser = new XmlSerializer(typeof(RetentionBL));
        StringWriter writer = null;
        try
        {
            writer = new StringWriter();
            ser.Serialize(writer, source);

            return writer.ToString();
        }
        finally
        {
            if (writer != null)
                writer.Close();
        }
    }

    public static RetentionBL LoadXml(string source)
    {
        XmlSerializer ser = new XmlSerializer(typeof(RetentionBL));
        StringReader reader = null;
        try
        {
            reader = new StringReader(source);
            XmlTextReader xmlReader = new XmlTextReader(reader);
            xmlReader.XmlResolver = null;

            return (RetentionBL)ser.Deserialize(xmlReader);
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }
    }
       #endregion
}

/// <summary>
/// Orders rules by ascending Priority; equal priorities compare as 0, and Array.Sort is not stable,
/// so such rules may end up in any relative order.
/// </summary>
public class RulesComparer : IComparer<Rule>
{
    #region IComparer<Rule> Members

    public int Compare(Rule x, Rule y)
    {
        return (x.Priority < y.Priority) ? -1 : ((x.Priority == y.Priority) ? 0 : 1);
    }

    #endregion
}

/// <summary>
/// Wraps one rule so that it serializes under a RuleHolder root; both constructors are private, so
/// code outside the class works only through the static SaveXml and LoadXml.
/// </summary>
[Serializable]
[XmlRoot("RuleHolder", Namespace = "http://www.landetro.com/bradatro")]
public class RuleHolder
{
    #region Fields

    private Rule rule;
    #endregion

    #region Properties
    public Rule Rule
    {
        get { return rule; }
        set { rule = value; }
    }

    #endregion
    #region Constructors

    private RuleHolder()
    {
    }
    
    private RuleHolder(Rule source)
    {
        this.rule = source;
    }
    #endregion

    #region Serializing/Deserializing

    public static string SaveXml(Rule rule)
    {
        XmlSerializer ser = new XmlSerializer(typeof(RuleHolder));
        StringWriter writer = null;
        try
        {
            writer = new StringWriter();
            ser.Serialize(writer, new RuleHolder(rule));

            return writer.ToString();
        }
        finally
        {
            if (writer != null)
                writer.Close();
        }
    }

    public static Rule LoadXml(string source)
    {
        XmlSerializer ser = new XmlSerializer(typeof(RuleHolder));
        StringReader reader = null;
        try
        {
            reader = new StringReader(source);
            XmlTextReader xmlReader = new XmlTextReader(reader);
            xmlReader.XmlResolver = null;

            return ((RuleHolder)ser.Deserialize(xmlReader)).Rule;
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }
    }
    #endregion
}

[Serializable()]
[XmlRoot("RetentionPolicyNameList", Namespace = "http://www.landetro.com/bradatro")]
public class RetentionPolicyNameList
{
    #region Properties
    public List<String> PolicyNames
    {
        get
        {
            return this.policyNames;
        }
        set
        {
            this.policyNames = value;
        }
    }
    public String PolicyNameInEdit
    {
        get
        {
            return this.policyNameInEdit;
        }
        set
        {
            this.policyNameInEdit = value;
        }
    }
    #endregion

    private List<string> policyNames = new List<string>();

    private string policyNameInEdit = string.Empty;

    #region Constructors

    private RetentionPolicyNameList()
    {
    }    

    /// <summary>
    /// Collects the Description of each rule in array order, together with the name of the policy
    /// currently being edited.
    /// </summary>
    private RetentionPolicyNameList(BradaTro.CS.Rule[] source, String currentPolicyName)
    {
        this.policyNames.Clear();

        foreach (Rule rule in source)
            this.policyNames.Add(rule.Description);

        this.PolicyNameInEdit = currentPolicyName;
    }
    #endregion

    #region Serializing/Deserializing

    public static string SaveXml(Rule[] rules, string currentPolicyName)
    {
        XmlSerializer ser = new XmlSerializer(typeof(RetentionPolicyNameList));
        StringWriter writer = null;
        try
        {
            writer = new StringWriter();
            ser.Serialize(writer, new RetentionPolicyNameList(rules, currentPolicyName));

            return writer.ToString();
        }
        finally
        {
            if (writer != null)
                writer.Close();
        }
    }

    /// <summary>
    /// A null or empty source yields an empty list with an empty PolicyNameInEdit instead of a
    /// parse error.
    /// </summary>
    public static RetentionPolicyNameList LoadXml(string source)
    {
        XmlSerializer ser = new XmlSerializer(typeof(RetentionPolicyNameList));
        StringReader reader = null;
        try
        {
            if(string.IsNullOrEmpty(source))
                return new RetentionPolicyNameList();

            reader = new StringReader(source);
            XmlTextReader xmlReader = new XmlTextReader(reader);
            xmlReader.XmlResolver = null;

            return (RetentionPolicyNameList)ser.Deserialize(xmlReader);
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }
    }
    #endregion
}
