using Garrora.Data;
using System.Collections.Generic;
using Garrora.Interfaces;

namespace Garrora
{
#if FRAMEWORK    
    public class DefaultRateContainer : IHasRates, IHasCostRates
    {
        public TCurrency Currency
        {
            get;
        }

        bool _TravelAtWorkRates;
        public bool TravelAtWorkRates_CACHED;
        public bool TravelAtWorkRates
        {
            get
            {
                if (!TravelAtWorkRates_CACHED)
                {
                    _TravelAtWorkRates = Settings.Rates.Defaults.TravelAtWorkRates;
                    TravelAtWorkRates_CACHED = true;
                }
                return _TravelAtWorkRates;
            }
            set
            {
                _TravelAtWorkRates = value;
                TravelAtWorkRates_CACHED = true;
            }
        }

        List<TRateLink> _RateLinks;
        [GarroraCacheFlag]
        public bool RateLinks_CACHED;

        public void ClearRateLinksCacheFlag()
        {
            RateLinks_CACHED = false;
        }

        public List<TRateLink> RateLinks
        {
            get
            {
                if (!RateLinks_CACHED)
                {
                    List<TClassification> cList = TClassification.GetChildList("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                    cList.AddRange(TClassification.GetChildList("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
                    cList.AddRange(TClassification.GetChildList("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));
                    cList.AddRange(TClassification.GetChildList("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690"));

                    List<TClassification> foundList = new List<TClassification>();
                    _RateLinks = TRateLink.GetListByForeignID("__DEFAULT", -1, null);
                    _RateLinks.RemoveAll(o => o.Classification == null || o.Classification.Deleted || o.Classification.Archived);
                    foreach (TRateLink rl in _RateLinks)
                    {
                        if (rl.Classification != null)
                        {
                            foundList.Add(rl.Classification);
                        }
                    }

                    foreach (TClassification item in cList)
                    {
                        if (foundList.Find(o => o.ID == item.ID) == null)
                        {
                            TRateLink newLink = new TRateLink();
                            newLink.Classification = item;
                            _RateLinks.Add(newLink);
                        }
                    }
                    RateLinks_CACHED = true;
                }
                return _RateLinks;
            }
        }

        public List<TRate> Rates
        {
            get
            {
                List<TRate> result = new List<TRate>();
                foreach (TRateLink rl in RateLinks)
                {
                    if (rl.IsCustomRate)
                    {
                        result.Add(rl.CustomChargeOutRate);
                    }
                    else
                    {
                        result.Add(rl.ChargeOutRate);
                    }
                }
                return result;
            }
        }

        public void ApplyDefaults(IHasRates objectWithRates)
        {
            objectWithRates.TravelAtWorkRates = TravelAtWorkRates;
            foreach (TRateLink defaultLink in RateLinks)
            {
                if (defaultLink.EffectiveChargeOutRate != null || (objectWithRates is IHasCostRates && defaultLink.EffectiveCostRate != null))
                {
                    TRateLink objectLink = objectWithRates.RateLinks.Find(o => o.ClassificationID == defaultLink.ClassificationID);
                    if (objectLink != null)
                    {
                        if (defaultLink.EffectiveChargeOutRate != null)
                        {
                            objectLink.ChargeOutRateID = defaultLink.EffectiveChargeOutRate.ID;
                        }
                        if (objectWithRates is IHasCostRates && defaultLink.EffectiveCostRate != null)
                        {
                            objectLink.CostRateID = defaultLink.EffectiveCostRate.ID;
                        }
                    }
                }
            }
        }

        public void RemoveLabel(TClassification c)
        {
            _RateLinks.RemoveAll(o => o.ClassificationID == c.ID);
        }

        public void CheckLabelExistsOrUpdate(TClassification rateLabel)
        {
            TRateLink link = RateLinks.Find(o => o.ClassificationID == rateLabel.ID);
            if (link == null)
            {
                TRateLink nr = new TRateLink();
                nr.Classification = rateLabel;
                _RateLinks.Add(nr);
            }
            else
            {
                link.Classification = rateLabel;
            }
        }

        public void UpdateRate(TRate rate)
        {
            foreach (TRateLink link in RateLinks)
            {
                if (link.ChargeOutRate != null && link.ChargeOutRate.ID == rate.ID)
                {
                    link.ChargeOutRate = rate;
                }
                if (link.CostRate != null && link.CostRate.ID == rate.ID)
                {
                    link.CostRate = rate;
                }
            }
        }

        public void Save()
        {
            Settings.Rates.Defaults.TravelAtWorkRates = TravelAtWorkRates;
            if (_RateLinks != null)
            {
                foreach (TRateLink rl in _RateLinks)
                {
                    if (rl.SomethingChangedDeep && !rl.InMemoryDeleted)
                    {
                        if (!rl.AddCalled && rl.ID <= 0)
                        {
                            rl.Add(false);
                        }
                        rl.ForeignID = -1;
                        rl.ForeignTable = "__DEFAULT";
                        rl.Update();
                    }
                    if (rl.ID > 0 && rl.InMemoryDeleted)
                    {
                        rl.Delete();
                    }
                }
            }
        }

        public void Cancel()
        {
            if (_RateLinks != null)
            {
                foreach (TRateLink rl in _RateLinks)
                {
                    rl.Cancel();
                }
            }
        }
    }
#endif
}
