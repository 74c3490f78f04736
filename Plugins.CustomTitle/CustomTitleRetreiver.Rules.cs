namespace Plugins.CustomTitle
{
  public partial class CustomTitleRetreiver
  {
    /// <summary>The rules file beside the plug-in's assembly.</summary>
    private const string CommonRulesFileName = "CustomTitleRules.Common.txt";

    /// <summary>The user's rules file in the plug-in's content folder.</summary>
    private const string LocalRulesFileName = "CustomTitleRules.txt";

    private const string CommentFlag = "//";

    /// <summary>Splits a rule line into process, title pattern, document pattern and replacements.</summary>
    private static readonly char[] RuleSplitter = { '\t' };
  }
}
