/*
 * Defines the shared shape of an adorner: a fixed-size strip of clickable image buttons drawn over
 * an entity on a page. The base constructor adds a help button when the entity has a help context
 * and the page's renderer options allow it. Because base constructors run first, that button comes
 * first in Buttons, ahead of any buttons a subclass appends. Each AdornerButton pairs a click
 * callback with image bytes and a label, and a subclass's Draw fills in its RelativeArea.
 * ImageByteArrays supplies the button images as byte arrays decoded from Base64 text.
 */
using Garrora.Printing.Shared.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace Garrora.Printing
{
    /// <summary>
    /// Subclasses supply Size and Draw; SignatureEntityAdornerOptions.Draw lays out Buttons and
    /// stores each button's square in its RelativeArea.
    /// </summary>
    public abstract class EntityAdornerOptions
    {
        /// <summary>
        /// Side length of a square button in 96-DPI units; layout multiplies it by DPI/96, so at
        /// 144 DPI a button is 37.5 units wide.
        /// </summary>
        internal const float ButtonWidth = 25f;

        public abstract SizeF Size { get; }

        /// <summary>
        /// The signature subclass places its buttons in the band of one button height just above
        /// the Top of adornerTransformedBounds.
        /// </summary>
        public abstract void Draw(Graphics g, RectangleF adornerTransformedBounds);

        public Action<Shared.Entity> OnHelpContextClicked { get; set; }

        /// <summary>
        /// Private and assigned only in the constructor, so HelpContextClicked always reads the
        /// entity this adorner was built for.
        /// </summary>
        Shared.Entity Entity { get; set; }

        protected VisualPage VisualPage { get; set; }

        /// <summary>
        /// Gap between the bounds' right edge and the rightmost non-help button.
        /// </summary>
        public float PaddingRight { get; set; } = 5f;

        /// <summary>
        /// List order is layout order: the first non-help button sits rightmost, and each later one
        /// shifts one button width to the left.
        /// </summary>
        public List<AdornerButton> Buttons { get; set; } = new List<AdornerButton>();

        /// <summary>
        /// Both arguments are dereferenced here, through Entity.HelpContext and vp.RendererOptions,
        /// so neither may be null.
        /// </summary>
        public EntityAdornerOptions(Shared.Entity adornedEntirt, VisualPage vp)
        {
            this.Entity = adornedEntirt;
            this.VisualPage = vp;

            // The help button's callback is this instance's HelpContextClicked; an entity with a
            // null or empty HelpContext, or a page with help buttons switched off, gets no help
            // button.
            if (!string.IsNullOrEmpty(Entity.HelpContext) && vp.RendererOptions.ShowHelpContextButtons)
                Buttons.Add(new HelpButton() { OnClick = this.HelpContextClicked, Image = ImageByteArrays.Help_Context, Text = "Help" });
        }

        void HelpContextClicked()
        {
            // Does nothing when HelpContext is null or empty at click time.
            if (Entity != null && !string.IsNullOrEmpty(Entity.HelpContext))
            {
                // Starts a process whose FileName is the help-context string; the Process object
                // is not kept, and nothing waits on it.
                new Process() { StartInfo = new ProcessStartInfo() { FileName = Entity.HelpContext } }.Start();
            }
        }
    }

    /// <summary>
    /// Data for one clickable square: the callback to run, the image to paint, a label, and the
    /// rectangle it was last drawn in.
    /// </summary>
    public class AdornerButton
    {
        public Action OnClick { get; set; }
        /// <summary>
        /// Encoded image bytes; when this is null, the signature adorner outlines the button's
        /// square with a black rectangle instead.
        /// </summary>
        public byte[] Image { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Holds the square from the most recent Draw, in that draw's Graphics coordinates, and
        /// stays at its default value until the first draw.
        /// </summary>
        public RectangleF RelativeArea { get; set; }
    }

    /// <summary>
    /// Carries no members; its type alone tells the signature adorner's Draw to put this button at
    /// the left edge rather than in the right-hand row.
    /// </summary>
    public class HelpButton : AdornerButton
    {
    }

    /// <summary>
    /// Button images kept as byte arrays, decoded when the class is first used; the fields are
    /// public and writable, and a button copies the reference when it is created, so reassigning a
    /// field changes only buttons created afterward.
    /// </summary>
    public static class ImageByteArrays
    {
        #region Images

        public static byte[] Up = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsIAAA7CARUoSoAAAADGSURBVDhPYxjkQLheAozxACYojQmE6yWB5H4whrCxAkYojQogGvYBsQaYz8BwA4idGN42PodwEQDTAEzNMIDVEFQDcGuGAQxDEGEACSxkze+hNAjA2CC5fVC1YIAUiP9BroHx1wBxD4QJBiA2SAwEgGrAasEAYcDbJpCzHIG4G4ijgPg3EMMAiA0SA8k5QtWCAfZYAAHh+lIg2QXhMJQB/Q3SjAGQvEAeoNgAZiiNCbgcQP6+DcS7gfgAw/eDz0DCgw0wMAAAeAov1U9j9JsAAAAASUVORK5CYII=");
        public static byte[] Down = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsIAAA7CARUoSoAAAAC5SURBVDhPYxhwwAilMYFwvSmQdIBwGA4wvG08DWWjACYojQ2ANHdBMcwgDIDPAKIAlQ0QrpcC4i4gZoWKIABIDCInBRUBA4QBwnWSQHI/EJcC8TIgRjYExAaJgeT2Q9WCAZILGP8DiX8QNkMIEJdAmGAAYoPEQACoBqwWDFCjUbgeZPI+INYA8zHBDSB2AkbpcwgXWzrAbQiGZhDAnpAwDcGqGQTwpUSYISCAVTNhIFwvAcaDGDAwAAB1nilWh5yzZQAAAABJRU5ErkJggg==");
        public static byte[] Left = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAACoSURBVDhPYxjkQLhegkG4ThLKwwqYoDQmEK4HadzPwMB4AMiWgghiAuwGQDTvA2INIFYD4gIgxgowDUDVDAJrgLgawsQEjFAaAjA1vwfiHiD+DeYhwAGGt42nQQyEAaAAA/sZrhkfKAMa0A1i4A5EIgEVvQAD2AMxCqgB3RAwwPTC28bnQNIJiG+A+QwMIUDcCmFiAuxhgGrILSCeAMRkACKS8kADBgYA66IqkNRQO7YAAAAASUVORK5CYII=");
        public static byte[] Right = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAClSURBVDhPYxjkQLhOgkG4XgLKwwqYoDQmEK6XYmBgPAhk7QeyJSGCmAC3AQwMBUCsBsQaQLwPlyH4DKgG4jUQJm5DGKE0yMmmQNIBwoEDViAuAWJBMI+B4QYQOzG8bXwO4aIaUAokuyAcvABkiCPQkBcgDj4vEAWo6AV0IFwP0rwMiEPAfCyaQQCfF1qBGK9mEMBnwAQgvgXEODUTBkQk5YEGDAwALXgnj2Hn1RMAAAAASUVORK5CYII=");
        public static byte[] Add = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAACQSURBVDhP3ZTLCoAgEEWdNlGL+uT84qBVG6FGHWF8FZoQdcCcQk93KIQDEZYdx2DLergwAgCousdptHDFuccxmieEll28y4OvTSYskWn4+s5cEaWUmUtlIV7CWlkyYSt+KgQ5UxXTPGHRV04lO+Tm79NCR3CbRSwTVRa+792Wc3zrx45arsVpksfXExq3LMQJfQyZxJzPv2gAAAAASUVORK5CYII=");
        public static byte[] Remove = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsIAAA7CARUoSoAAAAB6SURBVDhP7ZRJCsAgDABNL6X9/zt79SK0iQvEKJZEjw7EiMgYcYEXcQmPcaWuHS5sAIDc+6doSPhgPjHuOJIh2WCtCj63W6FGRvD5R2yREELMWpmkqtAq61a4ii2cRyfE02xCoBPS1ZAh2IcyT/OWrRTN8IO1sHjLzn2ShkT6UhOotAAAAABJRU5ErkJggg==");
        public static byte[] Add_Row = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAABPSURBVDhPY/wPBAxUBExQmmqAEYip6sJRL1MORr1MORg8XmZscAfT/xt2gmkYoLqXaROGIF8zMjKCGDhpsGKoN3EBkPep70Kg7SMqUhgYAAZGNP4bJvVMAAAAAElFTkSuQmCC");
        public static byte[] Add_Col = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAEqSURBVDhPpZRBaoRAEEVLBwQRdSMKLsQLeMbM9dx7AheCbkREBEEr1ZWaSSdxJq0+aPj17fnzW1FAIQxD7PveWCuKosA8z3EYBnEQbRC2bQPb/hpNtKIsS6iqCoIgEAfgeZXCwbIsY63IsgziOIZxHMXRAs80rOsauq4D3/fFuRiYpik3nOdZnItHbpqGG7quK87FhkmScMNlWcR5E2jSsG1bbug4jjhvjmzSMIoibriuqzgAFv0YWVCYyD/60Vj3FephqGue54ljGLinX8H99Xtmohma93gG/nfPdM1QU+se8tLhHeoYj3830cztJuInHHi04e9m+sw7TjV8BW3EaZqQXh8ljTRDM3wEvHS44dEjMzTvwTso+PiRacb7wEuHA0811L6B3wB8Al4qlxeLjxgWAAAAAElFTkSuQmCC");
        public static byte[] Remove_Row = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAA9SURBVDhPY/wPBAxUBExQmmqAEYip6sJRL1MORr1MORiBXqa+gYyMoGAE+p0ADQYgNj4MBNSP5ZEWKQwMAFZzHCKx6OpwAAAAAElFTkSuQmCC");
        public static byte[] Remove_Col = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAEWSURBVDhPpZRBCoMwEEVHBUFE3YiCC/EC3v8M7j2BC0E3IlIEQdPMdNqmrbZpfBD8+cbvTwRBMFEUiWEYtDVSlqUoikKM48iOEDYw27aBbd+mOhqpqgrquoYwDNkBeNyV4WBZlrZG8jyHJElgmiZ2lECThk3TQN/3EAQBOycDsyyjhvM8s3Nyy23bUkPP89g52TBNU2q4LAs7XwJ1GnZdRw1d12Xny5Z1GsZxTA3XdWUHwJIPCxIyjOWHvjdWfQQ/Bt7zfZ8dzcA9fQT1V89MRxNyvscj8NeZqZo4aEorcBv3t+townFYvEKBfzfE4INBK4waHkCBfzeU4XC53K5vwywQkfM9aIXRluV8Dwo0aqj8A58AXAH9TGoJZmNjvAAAAABJRU5ErkJggg==");
        /// <summary>
        /// Image for the help button that EntityAdornerOptions' constructor adds.
        /// </summary>
        public static byte[] Help_Context = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAABGdBTUEAAK/INwWK6QAAABl0RVh0U29mdHdhcmUAQWRvYmUgSW1hZ2VSZWFkeXHJZTwAAAKkSURBVDjLpZPdT5JhGMb9W+BPaK3matVqndXWOOigA6fmJ9DUcrUMlrN0mNMsKTUznQpq6pyKAm8CIogmypcg8GIiX8rHRHjhVbPt6o01nMvZWge/k3vP9duuZ/edAyDnf/hjoCMP2Vr3gUDj3CdV6zT1xZ6iFDaKnLEkBFOmPfaZArWT5sw60iFP+BAbOzTcQSqDZzsNRyCNkcVoaGghzDlVQKylOHJrMrUZ2Yf52y6kc36IxpyoH1lHF7EBgyMKV4jCJ5U/1UVscU4IZOYEa3I1HtwI01hwxlDLhDoJD/wxGr5YGmOLAdRIrVCuhmD3JdA6SQabx12srGB0KSpc86ew4olDOGjH4x4z0gdHDD9+c4TaQQtq+k2Yt0egXYugTmoVZgV9cyHSxXTtJjZR3WNCVfcK/NE0ppYDUNu2QTMCtS0IbrsOrVMOWL27eNJtJLOCDoWXdgeTEEosqPxoBK/TwDzWY9rowy51gJ1dGr2zLpS2aVH5QQ+Hbw88sZ7OClrGXbQrkMTTAQu4HXqUv9eh7J0OSfo7tiIU+GItilpUuM/AF2tg98eR36Q+FryQ2kjbVhximQu8dgPKxPMoeTuH4tfqDIWvCBQ2KlDQKEe9dBlGTwR36+THFZg+QoUxAL0jgsoOQzYYS+wjskcjTzSToVAkA7Hqg4Spc6tm4vgT+eIFVvmb+eCSMwLlih/cNg0KmpRoGzdl+BXOb5jAsMYNjSWAm9VjwesPR1knFilPNMu510CkdPZtqK1BvJQsoaRZjqLGaTzv1UNp9EJl9uNqxefU5QdDnFNX+Y5Qxrn9bDLUR6zjqzsMizeWYdG5gy6ZDbk8aehiuYRz5jHdeDTKvlY1IrhSMUxe4g9SuVwpdaFsgDxf2i84V9zH/us1/is/AdevBaK9Tb3EAAAAAElFTkSuQmCC");
        /// <summary>
        /// Image for the Toggle Name button in SignatureEntityAdornerOptions.
        /// </summary>
        public static byte[] ToogleName = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAABGdBTUEAAK/INwWK6QAAABl0RVh0U29mdHdhcmUAQWRvYmUgSW1hZ2VSZWFkeXHJZTwAAAMxSURBVBgZdcFraFtlAAbg9zvnO5fcTk7Smda2SRvbLbau69aSUXWdE4rTuTlBnUxkYzgUFX9VLKJ4mQoyEMShwqygqKWKjKEDYSiuk152payKTdvFZZCmSdauTXNyTs4ln/vhjxLc85D1n82BASAMcqcqfPDgeu+BWpmXzl3XUqNThWPJtHbc55MRUCSUNQeT78WwFnWKNsAAw6oYaUryFUrErOEYl+a0C8mU/o2iyvD6ZNwOdW6aYAIPn8z1PBBx7x88OX8k0iBvpgyCKIv3KiH3DoFBqlgMt9gA3sAaHCs5KK9anr425UhzUKrnjUqqK+SK1MhcoKxZNTLPHdwYdb1W76cvLGZMEVU43aigRRUON/po15Wp5cvtdeKzDQp/j+RUmAeVWp9I1NlZbaxYsPP6sjWEKtTv4h55KB58e/z84vDpM9m3WMmULNP5VA25tzTdrXYspPSvbiwYo7FWz8dHdxzfkxhaucx7O6DdGAEx0gfpgb7QywEvnwsoVPPAXlIa3H13BD0BItKwV7AKJcLO3hkSor01vwZ3xdR3Xev2wB/dguV/Ypg+PXiU+j10Lw84AVUgstfFVsr0t1MXV8ObN/l6rKKd4xkb2Bkd3fDitqzkV+/H0tW/IRITPqUO3pqIn/I8caaTJfx+ocBMwQXKkbbWJvn1ZKLwcypZeuf7p97cFO/u+VZteRjlzDBEN0FqchqWYS4aevE+bva6gZ/OLCOTtznKk8fr1gmfuCWuZTFbHrt0eH94a3f8O7X1UWLMfwEi3ITg9UEuXc1ahUxf/JUTM3Rm3kJ92AVR4CjAnnbLXC1z2OyTjT/0ehr3feRvfQxG+nNwgg2zEEV+ZHzV0Uu7u/rPTeIWwhhDtV/er3+iOf7MUGz7XtHMfg3CmzBWGpE/e153dK091j9+Df/hUOXLlyLPNXUf+tFiYTEzdQwVGNCWGpAbmcg5hrYx1j9+DWtQVFGaNwy2b3seieFXMfPHGKRIJ+xcYj4g8js7BiaSqMKhSmJuwTb/OoVoZy88nhjSF6eKhm7u6hiY+BP/gzDGsNa+7UG9665aurUtCiaUx/Rc/tDuD68kcRv/AvFKVJouQOXGAAAAAElFTkSuQmCC");
        /// <summary>
        /// Image for the Toggle Date button in SignatureEntityAdornerOptions.
        /// </summary>
        public static byte[] ToggleDate = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAABGdBTUEAAK/INwWK6QAAABl0RVh0U29mdHdhcmUAQWRvYmUgSW1hZ2VSZWFkeXHJZTwAAAIESURBVDjLlVJtaxpBEH7uvNSL50skFBqCiDVYpCWiIAjtx4Ih4I/zs78jkD9QioVAUBGNWigqRfpBxSO+3LnbmY13mNQWOvAwuzszz7zsQEoJBomWzWY/V6vVb5lM5oruBr/tYBQKhU+1Wu0r+/CbF6cOA02Tv9jr5gbn+TyGd3cQlQpe40nYFry9xZvLS/y8v8fm+lrZ0lJqukbCTlYwCCsWw3a7RTgex3EggLiuK5jkYkYiynYcjcLcEXOsvjvDNAx0BgPl1O31IIjEPjmBHQ5ja5rodLvK1nl48Ang9dgHRIyyN87O0LNtXFD2FLWmU4B0HKxdF99JDwhvhUCB9CPZLwDd2K/gw+kp3lsW5GYDl5wEg8heEdG7oyNkSGuE4GKBRyL1q6jX69J13b/CcRy5XC4VWPiNYzjWwAFZr9dot9tIp9Po9/uq9/l8jnK57H25L/ohAg4ejUaI0ORzuRxSqRRCoRAosw+P6BmB95inXfAWhdFqtVQ1Dg+UqqNW/Jg/WnhZ4mw2g6DJc/BkMlFnhud3cAb7ZNwOrbaaQzKZ5OXBcDiEQb/GA9XljoqU2A+u0CqzqVgswqKv5awcPB6PfSJ/Bgv6V5uEjoIN+wjQHrDmCjhzIpHAarVSLfktdGlNyTHKZf1LvAqYrNlsolQqPRFMp9MvjUbjI/5D6Dd+sP4NLTpNB1cxufkAAAAASUVORK5CYII=");

        #endregion
    }
}
