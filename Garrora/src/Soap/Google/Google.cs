namespace Garrora.Soap.Google {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GoogleSoap", Namespace="http://mapservice.example")]
    public class Google : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback DirectionsRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback DistanceRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback PlacesRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback NearbyPlaceRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback PlaceDetailRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback LocationRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback LocationRequestJSONOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetShortUrlOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDistanceMatrixJsonOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDirectionsJsonOperationCompleted;
        
        public Google() {
            this.Url = "http://mapservice.example/service/google.asmx";
        }
        
        public event DirectionsRequestCompletedEventHandler DirectionsRequestCompleted;
        
        public event DistanceRequestCompletedEventHandler DistanceRequestCompleted;
        
        public event PlacesRequestCompletedEventHandler PlacesRequestCompleted;
        
        public event NearbyPlaceRequestCompletedEventHandler NearbyPlaceRequestCompleted;
        
        public event PlaceDetailRequestCompletedEventHandler PlaceDetailRequestCompleted;
        
        public event LocationRequestCompletedEventHandler LocationRequestCompleted;
        
        public event LocationRequestJSONCompletedEventHandler LocationRequestJSONCompleted;
        
        public event GetShortUrlCompletedEventHandler GetShortUrlCompleted;
        
        public event GetDistanceMatrixJsonCompletedEventHandler GetDistanceMatrixJsonCompleted;
        
        public event GetDirectionsJsonCompletedEventHandler GetDirectionsJsonCompleted;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/DirectionsRequest", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DirectionsRequest(string start, string end, string waypoints) {
            return ((string)(this.Invoke("DirectionsRequest", new object[] {
                        start,
                        end,
                        waypoints})[0]));
        }
        
        public System.IAsyncResult BeginDirectionsRequest(string start, string end, string waypoints, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DirectionsRequest", new object[] {
                        start,
                        end,
                        waypoints}, callback, asyncState);
        }
        
        public string EndDirectionsRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void DirectionsRequestAsync(string start, string end, string waypoints) {
            this.DirectionsRequestAsync(start, end, waypoints, null);
        }
        
        public void DirectionsRequestAsync(string start, string end, string waypoints, object userState) {
            if ((this.DirectionsRequestOperationCompleted == null)) {
                this.DirectionsRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDirectionsRequestOperationCompleted);
            }
            this.InvokeAsync("DirectionsRequest", new object[] {
                        start,
                        end,
                        waypoints}, this.DirectionsRequestOperationCompleted, userState);
        }
        
        private void OnDirectionsRequestOperationCompleted(object arg) {
            if ((this.DirectionsRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DirectionsRequestCompleted(this, new DirectionsRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/DistanceRequest", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DistanceRequest(string to, string from) {
            return ((string)(this.Invoke("DistanceRequest", new object[] {
                        to,
                        from})[0]));
        }
        
        public System.IAsyncResult BeginDistanceRequest(string to, string from, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DistanceRequest", new object[] {
                        to,
                        from}, callback, asyncState);
        }
        
        public string EndDistanceRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void DistanceRequestAsync(string to, string from) {
            this.DistanceRequestAsync(to, from, null);
        }
        
        public void DistanceRequestAsync(string to, string from, object userState) {
            if ((this.DistanceRequestOperationCompleted == null)) {
                this.DistanceRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDistanceRequestOperationCompleted);
            }
            this.InvokeAsync("DistanceRequest", new object[] {
                        to,
                        from}, this.DistanceRequestOperationCompleted, userState);
        }
        
        private void OnDistanceRequestOperationCompleted(object arg) {
            if ((this.DistanceRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DistanceRequestCompleted(this, new DistanceRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/PlacesRequest", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string PlacesRequest(string searchTerm) {
            return ((string)(this.Invoke("PlacesRequest", new object[] {
                        searchTerm})[0]));
        }
        
        public System.IAsyncResult BeginPlacesRequest(string searchTerm, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PlacesRequest", new object[] {
                        searchTerm}, callback, asyncState);
        }
        
        public string EndPlacesRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void PlacesRequestAsync(string searchTerm) {
            this.PlacesRequestAsync(searchTerm, null);
        }
        
        public void PlacesRequestAsync(string searchTerm, object userState) {
            if ((this.PlacesRequestOperationCompleted == null)) {
                this.PlacesRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPlacesRequestOperationCompleted);
            }
            this.InvokeAsync("PlacesRequest", new object[] {
                        searchTerm}, this.PlacesRequestOperationCompleted, userState);
        }
        
        private void OnPlacesRequestOperationCompleted(object arg) {
            if ((this.PlacesRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PlacesRequestCompleted(this, new PlacesRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/NearbyPlaceRequest", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string NearbyPlaceRequest(string keyword, double lat, double lng, double metresRadius) {
            return ((string)(this.Invoke("NearbyPlaceRequest", new object[] {
                        keyword,
                        lat,
                        lng,
                        metresRadius})[0]));
        }
        
        public System.IAsyncResult BeginNearbyPlaceRequest(string keyword, double lat, double lng, double metresRadius, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("NearbyPlaceRequest", new object[] {
                        keyword,
                        lat,
                        lng,
                        metresRadius}, callback, asyncState);
        }
        
        public string EndNearbyPlaceRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void NearbyPlaceRequestAsync(string keyword, double lat, double lng, double metresRadius) {
            this.NearbyPlaceRequestAsync(keyword, lat, lng, metresRadius, null);
        }
        
        public void NearbyPlaceRequestAsync(string keyword, double lat, double lng, double metresRadius, object userState) {
            if ((this.NearbyPlaceRequestOperationCompleted == null)) {
                this.NearbyPlaceRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnNearbyPlaceRequestOperationCompleted);
            }
            this.InvokeAsync("NearbyPlaceRequest", new object[] {
                        keyword,
                        lat,
                        lng,
                        metresRadius}, this.NearbyPlaceRequestOperationCompleted, userState);
        }
        
        private void OnNearbyPlaceRequestOperationCompleted(object arg) {
            if ((this.NearbyPlaceRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.NearbyPlaceRequestCompleted(this, new NearbyPlaceRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/PlaceDetailRequest", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string PlaceDetailRequest(string placeId, string fields) {
            return ((string)(this.Invoke("PlaceDetailRequest", new object[] {
                        placeId,
                        fields})[0]));
        }
        
        public System.IAsyncResult BeginPlaceDetailRequest(string placeId, string fields, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PlaceDetailRequest", new object[] {
                        placeId,
                        fields}, callback, asyncState);
        }
        
        public string EndPlaceDetailRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void PlaceDetailRequestAsync(string placeId, string fields) {
            this.PlaceDetailRequestAsync(placeId, fields, null);
        }
        
        public void PlaceDetailRequestAsync(string placeId, string fields, object userState) {
            if ((this.PlaceDetailRequestOperationCompleted == null)) {
                this.PlaceDetailRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPlaceDetailRequestOperationCompleted);
            }
            this.InvokeAsync("PlaceDetailRequest", new object[] {
                        placeId,
                        fields}, this.PlaceDetailRequestOperationCompleted, userState);
        }
        
        private void OnPlaceDetailRequestOperationCompleted(object arg) {
            if ((this.PlaceDetailRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PlaceDetailRequestCompleted(this, new PlaceDetailRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/LocationRequest", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LocationRequest(string postcode) {
            return ((string)(this.Invoke("LocationRequest", new object[] {
                        postcode})[0]));
        }
        
        public System.IAsyncResult BeginLocationRequest(string postcode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LocationRequest", new object[] {
                        postcode}, callback, asyncState);
        }
        
        public string EndLocationRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void LocationRequestAsync(string postcode) {
            this.LocationRequestAsync(postcode, null);
        }
        
        public void LocationRequestAsync(string postcode, object userState) {
            if ((this.LocationRequestOperationCompleted == null)) {
                this.LocationRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLocationRequestOperationCompleted);
            }
            this.InvokeAsync("LocationRequest", new object[] {
                        postcode}, this.LocationRequestOperationCompleted, userState);
        }
        
        private void OnLocationRequestOperationCompleted(object arg) {
            if ((this.LocationRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LocationRequestCompleted(this, new LocationRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/LocationRequestJSON", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LocationRequestJSON(string street, string postcode, string country) {
            return ((string)(this.Invoke("LocationRequestJSON", new object[] {
                        street,
                        postcode,
                        country})[0]));
        }
        
        public System.IAsyncResult BeginLocationRequestJSON(string street, string postcode, string country, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LocationRequestJSON", new object[] {
                        street,
                        postcode,
                        country}, callback, asyncState);
        }
        
        public string EndLocationRequestJSON(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void LocationRequestJSONAsync(string street, string postcode, string country) {
            this.LocationRequestJSONAsync(street, postcode, country, null);
        }
        
        public void LocationRequestJSONAsync(string street, string postcode, string country, object userState) {
            if ((this.LocationRequestJSONOperationCompleted == null)) {
                this.LocationRequestJSONOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLocationRequestJSONOperationCompleted);
            }
            this.InvokeAsync("LocationRequestJSON", new object[] {
                        street,
                        postcode,
                        country}, this.LocationRequestJSONOperationCompleted, userState);
        }
        
        private void OnLocationRequestJSONOperationCompleted(object arg) {
            if ((this.LocationRequestJSONCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LocationRequestJSONCompleted(this, new LocationRequestJSONCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/GetShortUrl", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetShortUrl(string urlToShorten) {
            return ((string)(this.Invoke("GetShortUrl", new object[] {
                        urlToShorten})[0]));
        }
        
        public System.IAsyncResult BeginGetShortUrl(string urlToShorten, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetShortUrl", new object[] {
                        urlToShorten}, callback, asyncState);
        }
        
        public string EndGetShortUrl(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetShortUrlAsync(string urlToShorten) {
            this.GetShortUrlAsync(urlToShorten, null);
        }
        
        public void GetShortUrlAsync(string urlToShorten, object userState) {
            if ((this.GetShortUrlOperationCompleted == null)) {
                this.GetShortUrlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetShortUrlOperationCompleted);
            }
            this.InvokeAsync("GetShortUrl", new object[] {
                        urlToShorten}, this.GetShortUrlOperationCompleted, userState);
        }
        
        private void OnGetShortUrlOperationCompleted(object arg) {
            if ((this.GetShortUrlCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetShortUrlCompleted(this, new GetShortUrlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/GetDistanceMatrixJson", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDistanceMatrixJson(string[] origins, string[] destinations) {
            return ((string)(this.Invoke("GetDistanceMatrixJson", new object[] {
                        origins,
                        destinations})[0]));
        }
        
        public System.IAsyncResult BeginGetDistanceMatrixJson(string[] origins, string[] destinations, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDistanceMatrixJson", new object[] {
                        origins,
                        destinations}, callback, asyncState);
        }
        
        public string EndGetDistanceMatrixJson(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetDistanceMatrixJsonAsync(string[] origins, string[] destinations) {
            this.GetDistanceMatrixJsonAsync(origins, destinations, null);
        }
        
        public void GetDistanceMatrixJsonAsync(string[] origins, string[] destinations, object userState) {
            if ((this.GetDistanceMatrixJsonOperationCompleted == null)) {
                this.GetDistanceMatrixJsonOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDistanceMatrixJsonOperationCompleted);
            }
            this.InvokeAsync("GetDistanceMatrixJson", new object[] {
                        origins,
                        destinations}, this.GetDistanceMatrixJsonOperationCompleted, userState);
        }
        
        private void OnGetDistanceMatrixJsonOperationCompleted(object arg) {
            if ((this.GetDistanceMatrixJsonCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDistanceMatrixJsonCompleted(this, new GetDistanceMatrixJsonCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://mapservice.example/GetDirectionsJson", RequestNamespace="http://mapservice.example", ResponseNamespace="http://mapservice.example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDirectionsJson(string[] locations) {
            return ((string)(this.Invoke("GetDirectionsJson", new object[] {
                        locations})[0]));
        }
        
        public System.IAsyncResult BeginGetDirectionsJson(string[] locations, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDirectionsJson", new object[] {
                        locations}, callback, asyncState);
        }
        
        public string EndGetDirectionsJson(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetDirectionsJsonAsync(string[] locations) {
            this.GetDirectionsJsonAsync(locations, null);
        }
        
        public void GetDirectionsJsonAsync(string[] locations, object userState) {
            if ((this.GetDirectionsJsonOperationCompleted == null)) {
                this.GetDirectionsJsonOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDirectionsJsonOperationCompleted);
            }
            this.InvokeAsync("GetDirectionsJson", new object[] {
                        locations}, this.GetDirectionsJsonOperationCompleted, userState);
        }
        
        private void OnGetDirectionsJsonOperationCompleted(object arg) {
            if ((this.GetDirectionsJsonCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDirectionsJsonCompleted(this, new GetDirectionsJsonCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        new public void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
