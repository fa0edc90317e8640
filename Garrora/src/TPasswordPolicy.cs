/*
 * Checks candidate passwords against a configurable set of rules and rates password strength. An
 * instance stores its options and minimum length. The static MeetsPolicy overloads walk the
 * options and return false at the first rule that fails, and an empty set always passes.
 * PasswordStrength rates a password three ways, by a point score, by charset-size entropy and by
 * the length of Zippit's output, and combines the three ratings with Utils.MultiMin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Garrora.Data;

namespace Garrora
{
  public class TPasswordPolicy
  {
    /// <summary>
    /// The parameterless constructor uses this length together with the dictionary ban and the
    /// length rule.
    /// </summary>
    private const int _defaultMinPasswordLength = 5;

    private int _minLength;
    private HashSet<PasswordPolicyOption> _options = new HashSet<PasswordPolicyOption>();

    public TPasswordPolicy()
    {
      var defaultOptions = new HashSet<PasswordPolicyOption>();
		  defaultOptions.Add(PasswordPolicyOption.BanDictionary);
		  defaultOptions.Add(PasswordPolicyOption.RequireMinLength);
		  Init(_defaultMinPasswordLength, defaultOptions);
    }

    public TPasswordPolicy(HashSet<PasswordPolicyOption> policyOptions, int minPasswordLength)
    {
      Init(minPasswordLength, policyOptions);
    }

    private void Init(int pwLength, HashSet<PasswordPolicyOption> pwOptions)
	  {
		  _minLength = pwLength;
		  // Options are copied into this instance's own set, so later changes to the caller's set
		  // do not alter the policy; duplicates collapse.
		  foreach (var pwOption in pwOptions)
			  _options.Add(pwOption);
	  }

    /// <summary>
    /// True when the text holds at least one ASCII letter and one ASCII digit; lowercasing first
    /// lets one range cover both cases. For example, "abc1" is true and "abc" is false; letters
    /// outside a-z do not count.
    /// </summary>
    private static bool numberAlphaMix(string p)
    {
      bool l = false;
      bool n = false;

      p = p.ToLower();
      for (int i = 0; i < p.Length; i++)
      {
        char x = p[i];
        if ((x >= 'a') && (x <= 'z'))
        {
          l = true;
          if (n) break; else continue;
        }

        if ((x >= '0') && (x <= '9'))
        {
          n = true;
          if (l) break; else continue;
        }
      }

      return ((l && n));
    }

    /// <summary>
    /// Needs both an ASCII lowercase and an ASCII uppercase letter: "aB" passes and "ab1" fails.
    /// The loop stops once both have been seen.
    /// </summary>
    private static bool mixedCase(string p)
    {
      bool l = false;
      bool u = false;

      for (int i = 0; i < p.Length; i++)
      {
        char x = p[i];
        if ((x >= 'a') && (x <= 'z'))
        {
          l = true;
          if (u) break; else continue;
        }

        if ((x >= 'A') && (x <= 'Z'))
        {
          u = true;
          if (l) break; else continue;
        }
      }

      return ((l && u));
    }

    /// <summary>
    /// Only the exact lowercase word "password" fails; "Password" passes because the comparison is
    /// case-sensitive.
    /// </summary>
    private static bool satisfiesDictionaryTest(string p)
    {
      return p != "password";
    }

    public static bool MeetsPolicy(string candidatePassword, int userID, PasswordPolicyOption policy, int minLength)
    {
      var policyOptions = new HashSet<PasswordPolicyOption>();
      policyOptions.Add(policy);
      return MeetsPolicy(candidatePassword, userID, policyOptions, minLength);
    }

    /// <summary>
    /// Loads the user by ID only to get the user name for the RequireDifferentToUserName check.
    /// </summary>
    public static bool MeetsPolicy(string candidatePassword, int userID, HashSet<PasswordPolicyOption> policy, int minLength)
    {
      var user = new TUser(userID, TBase.eReadOptions.AnyButDraft);
      return MeetsPolicy(candidatePassword, user.UserName, policy, minLength);
    }

    public static bool MeetsPolicy(string candidatePassword, string userName, HashSet<PasswordPolicyOption> policy, int minLength)
    {
      // Options without a case below are ignored, and the user name comparison is exact and
      // case-sensitive.
      foreach (var option in policy)
      {
        switch (option)
        {
          case PasswordPolicyOption.BanDictionary:
            if (satisfiesDictionaryTest(candidatePassword) == false)
              return false;
            break;

          case PasswordPolicyOption.RequireMixedCase:
            if (mixedCase(candidatePassword) == false)
              return false;
            break;

          case PasswordPolicyOption.RequireMinLength:
            if (candidatePassword.Length < minLength)
              return false;
            break;

          case PasswordPolicyOption.RequireNumberAlphaMix:
            if (numberAlphaMix(candidatePassword) == false)
              return false;
            break;

          case PasswordPolicyOption.RequireDifferentToUserName:
            if (candidatePassword == userName)
              return false;
            break;
        }
      }

      // Nothing has gone wrong, so return true...
      return true;
    }

    public bool MeetsPolicy(string candidatePassword, int userID)
    {
      return MeetsPolicy(candidatePassword, userID, _options, _minLength);
    }

    public static ePasswordStrength PasswordStrength(string password)
    {
      var classicStrength = _GetClassicPasswordStrength(password);
      var entropyStrength = _CalculateEntropy(password);
      var complexityStrength = _GetPasswordComplexity(password);

      return Utils.MultiMin(classicStrength, entropyStrength, complexityStrength);

    }

    /// <summary>
    /// Scores one point each for length over 6, mixed case and a letter-digit mix, and at most one
    /// point for any listed symbol. Further points come for length over 12, at least 20 and at
    /// least 25. For example, "Abcdef1!" scores 4 and rates Strongest, while a score of 0 stays
    /// VeryWeak.
    /// </summary>
    private static ePasswordStrength _GetClassicPasswordStrength(string password)
    {
      var strength = ePasswordStrength.VeryWeak;

      var score = 0;

      // Score the password

      if (password.Length > 6)
        score ++;

      if (TPasswordPolicy.mixedCase(password))
        score ++;

      if (TPasswordPolicy.numberAlphaMix(password))
        score ++;

      if (password.Contains("."))
        score ++;
      else if (password.Contains("!"))
        score ++;
      else if (password.Contains("@"))
        score ++;
      else if (password.Contains("#"))
        score ++;
      else if (password.Contains("$"))
        score ++;
      else if (password.Contains("%"))
        score ++;
      else if (password.Contains("^"))
        score ++;
      else if (password.Contains("&"))
        score ++;
      else if (password.Contains("*"))
        score ++;
      else if (password.Contains("?"))
        score ++;
      else if (password.Contains("_"))
        score ++;
      else if (password.Contains("~"))
        score ++;
      else if (password.Contains("("))
        score ++;
      else if (password.Contains(")"))
          score ++;

      if (password.Length > 12)
        score ++;

      if (password.Length >= 20)
        score ++;

      if (password.Length >= 25)
        score ++;

      if (score == 1)
        strength = ePasswordStrength.Weak;
      else if (score == 2)
        strength = ePasswordStrength.Medium;
      else if (score == 3)
        strength = ePasswordStrength.Strong;
      else if (score >= 4)
        strength = ePasswordStrength.Strongest;

      return strength;
    }

    /// <summary>
    /// The bit count is log2 of the charset size times the length. For example, "abcdef12" has a
    /// charset of 26 + 10 = 36, about 5.17 bits per character, so 41.4 bits in all, which rates
    /// Strong. The char checks here are Unicode-aware, unlike the ASCII ranges above.
    /// </summary>
    private static ePasswordStrength _CalculateEntropy(string password)
    {
      // Calculate Characterset size
      int charsetSize = 0;

      if (password.Any(c => char.IsLower(c)))
        charsetSize = 26;
      if (password.Any(c => char.IsUpper(c)))
        charsetSize += 26;
      if (password.Any(c => char.IsDigit(c)))
        charsetSize += 10;
      if (password.IndexOfAny("\\|¬¦`!\"£$%^&*()_+-=[]{};:'@#~<>,./? ".ToCharArray()) >= 0)
        charsetSize += 36;

      // Calculate Shannon Limit 
      double shannonEntropy = Math.Log(charsetSize, 2) * password.Length;

      if (shannonEntropy < 20)
        return ePasswordStrength.VeryWeak;
      else if (shannonEntropy < 30)
        return ePasswordStrength.Weak;
      else if (shannonEntropy < 40)
        return ePasswordStrength.Medium;
      else if (shannonEntropy < 50)
        return ePasswordStrength.Strong;
      else
        return ePasswordStrength.Strongest;
    }
    
    /// <summary>
    /// Rates by the length of Zippit's output less 20. For example, 26 characters gives 6, which
    /// rates Medium, and anything under 24 rates VeryWeak.
    /// </summary>
    private static ePasswordStrength _GetPasswordComplexity(string password)
    {
      int complexity =  Garrora.Utilities.Zipper.Zippit(password).Length - 20;   // More than 20, it gets bigger!
      
      if (complexity < 4)
        return ePasswordStrength.VeryWeak;
      else if (complexity < 6)
        return ePasswordStrength.Weak;
      else if (complexity < 7)
        return ePasswordStrength.Medium;
      else if (complexity < 9)
        return ePasswordStrength.Strong;
      else
        return ePasswordStrength.Strongest;
    }

    /// <summary>
    /// Ordered from weakest to strongest starting at 1; Unknowable is 0 and carries the hidden
    /// attribute.
    /// </summary>
    public enum ePasswordStrength
    {
      [Garrora.Attributes.ShouldBeHidden(true)]Unknowable = 0,
      [Description("Very Weak")]VeryWeak = 1,
      Weak = 2,
      Medium = 3,
      Strong = 4,
      Strongest = 5
    }
  }  
}
