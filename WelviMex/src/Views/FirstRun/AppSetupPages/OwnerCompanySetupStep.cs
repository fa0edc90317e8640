/*
 * Collects the owner company details. Load starts a new TOwnerCompany and hands the step to its
 * OwnerCompanySetup page. IsValid requires a non-empty company name. Save writes the details and
 * then completes the step.
 */
using Garrora.Data;
using System;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public class OwnerCompanysetupStep : AppSetupStep
    {

        public TOwnerCompany CompanyDetails { get; set; }
        public OwnerCompanysetupStep(string stepID, Type pageDisplayClass) : base(stepID, pageDisplayClass)
        {
            
        }

        public override string Title => "Your Company Details";

        public override bool IsValid
        {
            get
            {
                return CompanyDetails != null && !string.IsNullOrEmpty(CompanyDetails.CompanyName);
            }
        }

        public override string GetInvalidMessage()
        {
            return "Please fill out your company name";
        }

        public override void Load()
        {
            // Each Load starts from a new, empty record, and the page is initialised only when
            // View is an OwnerCompanySetup.
            CompanyDetails = new TOwnerCompany();
            OwnerCompanySetup cs = View as OwnerCompanySetup;
            if (cs != null)
            {
                cs.Init(this);
            }
            CanGoBack = true;
            CanGoNext = true;
        }
      
        public override void Save()
        {
            if (CompanyDetails != null)
            {
                CompanyDetails.Update();
            }
            // CompleteStep is reached whether or not there were details to update.
            CompleteStep();
        }
    }
}
