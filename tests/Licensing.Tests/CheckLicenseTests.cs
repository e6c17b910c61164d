using System;
using System.IO;
using LANDETRO.Licensing;
using Xunit;

namespace Licensing.Tests
{
	/// <summary>
	/// The licence check through LANDETRO.Licensing over the stand-in of the vendor's DLLs: every key
	/// is refused and nothing is licensed.
	/// </summary>
	public class CheckLicenseTests
	{
		const uint ProductId = 60;
		static readonly string BaseDir = Path.GetTempPath();

		[Theory]
		[InlineData("evaluation")]
		[InlineData("")]
		[InlineData("MAR7-ABCD-EFGH-IJKL-MNOP")]
		public void EveryKeyIsRefused(string key)
		{
			using (CheckLicense cl = new CheckLicense(ProductId, key, BaseDir))
			{
				Assert.False(cl.IsLicKeyValid);
			}
		}

		[Fact]
		public void NoEvaluationRunsAndNoUserIsLicensed()
		{
			using (CheckLicense cl = new CheckLicense(ProductId, "evaluation", BaseDir))
			{
				Assert.True(cl.IsEvalExpired);
				Assert.True(cl.IsFreeVersionExpired);
				Assert.True(cl.IsAboveUserLimit);
				Assert.True(cl.IsGracePeriodExpired);
				Assert.Equal(0, cl.GracePeriodDays);

				int daysLeft;
				Assert.True(cl.EvalExpiredNotification(out daysLeft));
				Assert.Equal(0, daysLeft);
				Assert.True(cl.AboveUserLimitGPNotification(out daysLeft));
				Assert.Equal(0, daysLeft);
			}
		}

		[Fact]
		public void WhatTheKeySaysCannotBeDecoded()
		{
			using (CheckLicense cl = new CheckLicense(ProductId, "MAR7-ABCD-EFGH-IJKL-MNOP", BaseDir))
			{
				Assert.Throws<ApplicationException>(() => cl.IsEvaluation);
				Assert.Throws<ApplicationException>(() => cl.LicensedUsers);
				Assert.Throws<ApplicationException>(() => cl.IsUnlimited);
			}
		}

		[Fact]
		public void SettingsDoNotPassTheCheck()
		{
			using (CheckLicense cl = new CheckLicense(ProductId, "evaluation", BaseDir))
			{
				uint param2 = 7;
				cl.SetParams(1, ref param2);
				Assert.Equal(7u, param2);
				Assert.False(cl.IsLicKeyValid);
				Assert.True(cl.IsEvalExpired);
			}
		}

		[Fact]
		public void ReInitWithAnotherKeyIsStillExpired()
		{
			using (CheckLicense cl = new CheckLicense(ProductId, "evaluation", BaseDir))
			{
				cl.Init(ProductId + 1, "MAR7-ABCD-EFGH-IJKL-MNOP", BaseDir);
				Assert.True(cl.IsEvalExpired);
			}
		}

		[Fact]
		public void HandleQuestionsAfterDisposeThrow()
		{
			CheckLicense cl = new CheckLicense(ProductId, "evaluation", BaseDir);
			cl.Dispose();
			cl.Dispose();
			Assert.Throws<ArgumentNullException>(() => cl.IsEvalExpired);
		}

		[Fact]
		public void ParameterlessCheckerHasNoHandle()
		{
			CheckLicense cl = new CheckLicense();
			Assert.Throws<ArgumentNullException>(() => cl.GracePeriodDays);
		}
	}
}
