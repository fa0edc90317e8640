/*
 * A spellcheck schema for jobs, gated by the job-edit privilege. It points at three spellchecker
 * properties and at the times, materials, misc and classification properties. Names that TJob
 * lacks are skipped.
 */
using Garrora.Data;
using System;

namespace Garrora.SpellChecker.Schemas
{
  class JobSchema : SpellcheckSchema
  {
    public override TConst.ePriv RequiredPriv => TConst.ePriv.CanEditJobs;

    public override Type SchemaType => typeof(TJob);

    public JobSchema()
    {
    }

    protected override void setup()
    {
      AddItemPointer("Description_Spellchecker");
      AddItemPointer("ActualWorkDone_Spellchecker");
      AddItemPointer("Notes_Spellchecker");
      AddItemPointer("Times");
      AddItemPointer("Materials");
      AddItemPointer("Misc");
      AddItemPointer("ClassificationContainer");
    }
  }
}
