#!/usr/bin/env python3
"""Stand-in for the four weather services (api.met.no, api.weather.gov, api.openweathermap.org,
api.weather.gc.ca), which can't be reached from here.

It listens on 127.0.0.1 as an HTTPS proxy: it answers CONNECT for those hosts, ends TLS itself
with a certificate signed by a throwaway CA that it makes at start, and serves each request by
its Host. On every request it reads the data file of sites (WEATHER_SITES, else sites.json beside
this file), picks the site for the request and writes the service's JSON in that service's units,
with times relative to now. Readings in the data file are SI: temperature C, humidity %,
pressure Pa, wind m/s, precipitation chance %. MET Norway's high of today is the highest of
today's entries, the current one among them.

Usage: server.py DIR   (writes DIR/ca.pem, then DIR/port once it listens)
"""
import datetime, json, math, os, socketserver, ssl, subprocess, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HOSTS = ['api.met.no', 'api.weather.gov', 'api.openweathermap.org', 'api.weather.gc.ca']
NEAR = 1.0  # degrees: a point farther than this from every site has no site
SITES = os.environ.get('WEATHER_SITES') or os.path.join(os.path.dirname(os.path.abspath(__file__)), 'sites.json')
NWS = 'https://api.weather.gov/'


def make_certificates(folder):
    """A throwaway CA (ca.pem) and a certificate for HOSTS signed by it (server.pem)."""
    def run(*args):
        subprocess.run(['openssl'] + list(args), cwd=folder, check=True, capture_output=True)
    run('req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-keyout', 'ca.key', '-out', 'ca.pem', '-days', '2',
        '-subj', '/CN=weather stand-in CA', '-addext', 'basicConstraints=critical,CA:TRUE',
        '-addext', 'keyUsage=critical,keyCertSign,cRLSign')
    run('req', '-newkey', 'rsa:2048', '-nodes', '-keyout', 'server.key', '-out', 'server.csr', '-subj', '/CN=weather stand-in')
    with open(os.path.join(folder, 'server.ext'), 'w') as f:
        f.write('subjectAltName=' + ','.join('DNS:' + h for h in HOSTS) + '\nextendedKeyUsage=serverAuth\n')
    run('x509', '-req', '-in', 'server.csr', '-CA', 'ca.pem', '-CAkey', 'ca.key', '-CAcreateserial',
        '-out', 'server.pem', '-days', '2', '-extfile', 'server.ext')


def now():
    return datetime.datetime.now(datetime.timezone.utc).replace(microsecond=0)


def iso(t):
    return t.astimezone(datetime.timezone.utc).strftime('%Y-%m-%dT%H:%M:%SZ')


def local_day(day, hour):
    """hour o'clock on the day'th day from today, in this machine's time zone."""
    today = datetime.datetime.now().astimezone().replace(hour=0, minute=0, second=0, microsecond=0)
    return (today + datetime.timedelta(days=day)).replace(hour=hour).astimezone()


def distance(site, lat, lon):
    return math.hypot(site['lat'] - lat, (site['lon'] - lon) * math.cos(math.radians(lat)))


def nearest(sites, lat, lon):
    site = min(sites, key=lambda s: distance(s, lat, lon), default=None)
    return site if site is not None and distance(site, lat, lon) <= NEAR else None


def met(data, q):
    site = nearest(data['sites'], float(q['lat']), float(q['lon']))
    if site is None:
        return 404, None
    c, start = site['current'], now().replace(minute=0, second=0)

    def entry(t, temperature, day, symbol, details=None):
        return {'time': iso(t), 'data': {
            'instant': {'details': dict(details or {}, air_temperature=temperature)},
            'next_1_hours': {'summary': {'symbol_code': symbol}},
            'next_6_hours': {'summary': {'symbol_code': day['symbol']},
                             'details': {'air_temperature_min': day['low'], 'probability_of_precipitation': day['precipChance']}}}}
    series = [entry(start, c['temperature'], site['daily'][0], c['symbol'], {
        'relative_humidity': c['humidity'], 'air_pressure_at_sea_level': c['pressure'] / 100,
        'wind_speed': c['windSpeed'], 'wind_speed_of_gust': c['windGust'],
        'wind_from_direction': c['windDirection'], 'ultraviolet_index_clear_sky': c['uv']})]
    for i, day in enumerate(site['daily']):
        for hour, temperature in ((0, day['low']), (6, (day['low'] + day['high']) / 2), (12, day['high']), (18, (day['low'] + day['high']) / 2)):
            if local_day(i, hour) > start:
                series.append(entry(local_day(i, hour), temperature, day, day['symbol']))
    return 200, {'properties': {'meta': {'updated_at': iso(now())}, 'timeseries': series}}


def nws_alerts(sites):
    return {'features': [{'id': f"urn:stand-in:{site['nws']['station']}:{n}", 'properties': {
        'id': f"urn:stand-in:{site['nws']['station']}:{n}", 'event': a['event'], 'headline': a['headline'],
        'severity': a['severity'], 'urgency': a['urgency'], 'certainty': a['certainty'],
        'onset': iso(now()), 'effective': iso(now()), 'ends': iso(now() + datetime.timedelta(hours=a['hours'])),
        'expires': iso(now() + datetime.timedelta(hours=a['hours']))}}
        for site in sites for n, a in enumerate(site['alerts'])]}


def nws(data, path, q):
    sites = [s for s in data['sites'] if 'nws' in s]
    parts = path.strip('/').split('/')
    if parts[0] == 'points' and len(parts) == 2:
        lat, lon = (float(v) for v in parts[1].split(','))
        site = nearest(sites, lat, lon)
        if site is None:
            return 404, None
        grid, zones = NWS + 'gridpoints/' + site['nws']['grid'], site['nws']['zones']
        return 200, {'properties': {
            'gridId': site['nws']['grid'].split('/')[0], 'forecast': grid + '/forecast',
            'observationStations': grid + '/stations', 'forecastZone': NWS + 'zones/forecast/' + zones[0],
            'county': NWS + 'zones/county/' + zones[1], 'timeZone': 'UTC',
            'relativeLocation': {'properties': {'city': site['name'], 'state': site['state']}}}}
    if parts[0] == 'gridpoints':
        grid = '/'.join(parts[1:3])
        site = next((s for s in sites if s['nws']['grid'] == grid), None)
        if site is None:
            return 404, None
        if parts[3:] == ['stations']:
            return 200, {'features': [{'properties': {'stationIdentifier': site['nws']['station'], 'name': site['nws']['stationName']}}]}
        if parts[3:] == ['forecast', 'detailed']:
            periods = []
            for i, day in enumerate(site['daily']):
                for daytime in (True, False):
                    if daytime and i == 0 and site['nws'].get('nightFirst'):
                        continue
                    periods.append({
                        'name': local_day(i, 12).strftime('%A') + ('' if daytime else ' Night'),
                        'startTime': local_day(i, 6 if daytime else 18).isoformat(), 'isDaytime': daytime,
                        'temperature': day['high'] if daytime else day['low'], 'shortForecast': day['conditions'],
                        'icon': NWS + 'icons/land/' + ('day/' if daytime else 'night/') + day['symbol'],
                        'probabilityOfPrecipitation': {'unitCode': 'wmoUnit:percent', 'value': day['precipChance']}})
            return 200, {'properties': {'periods': periods}}
    if parts[0] == 'stations' and parts[2:] == ['observations']:
        site = next((s for s in sites if s['nws']['station'] == parts[1]), None)
        if site is None:
            return 404, None
        c = site['current']

        def measure(value, unit):
            return {'value': value, 'unitCode': 'wmoUnit:' + unit}
        return 200, {'features': [{'properties': {
            'station': NWS + 'stations/' + parts[1], 'timestamp': iso(now() - datetime.timedelta(hours=n, minutes=10)),
            'textDescription': c['conditions'].title(), 'temperature': measure(c['temperature'], 'degC'),
            'windDirection': measure(c['windDirection'], 'degree_(angle)'), 'windSpeed': measure(c['windSpeed'] * 3.6, 'km_h-1'),
            'windGust': measure(c['windGust'] * 3.6, 'km_h-1'), 'barometricPressure': measure(c['pressure'], 'Pa'),
            'relativeHumidity': measure(c['humidity'], 'percent')}} for n in range(int(q.get('limit', 1)))]}
    if path == '/alerts/active':
        if 'zone' in q:
            zones = set(q['zone'].split(','))
            return 200, nws_alerts([s for s in sites if zones & set(s['nws']['zones'])])
        site = nearest(sites, *(float(v) for v in q.get('point', '').split(',')))
        return 200, nws_alerts([site] if site else [])
    return 404, None


def owm(data, path, q):
    if q.get('appid') not in data['owmKeys']:
        return 401, {'cod': 401, 'message': 'Invalid API key.'}
    site = nearest(data['sites'], float(q['lat']), float(q['lon']))
    if site is None or path not in ('/geo/1.0/reverse', '/data/3.0/onecall'):
        return 404, None
    if path == '/geo/1.0/reverse':
        return 200, [{'name': site['name'], 'state': site['state'], 'country': site['country'], 'lat': site['lat'], 'lon': site['lon']}]
    c = site['current']

    def weather(text, icon):
        return [{'main': text.split()[-1].title(), 'description': text, 'icon': icon}]
    return 200, {
        'current': {'dt': int(now().timestamp()), 'temp': c['temperature'], 'pressure': c['pressure'] / 100,
                    'humidity': c['humidity'], 'uvi': c['uv'], 'wind_speed': c['windSpeed'], 'wind_gust': c['windGust'],
                    'wind_deg': c['windDirection'], 'weather': weather(c['conditions'], c['symbol'])},
        'daily': [{'dt': int(local_day(i, 12).timestamp()), 'temp': {'min': day['low'], 'max': day['high']},
                   'pop': day['precipChance'] / 100, 'weather': weather(day['conditions'], day['symbol'])}
                  for i, day in enumerate(site['daily'])],
        'alerts': [{'sender_name': 'stand-in', 'event': a['event'], 'start': int(now().timestamp()),
                    'end': int((now() + datetime.timedelta(hours=a['hours'])).timestamp()), 'description': a['headline']}
                   for a in site['alerts']]}


def ec(data, path, q):
    if path != '/collections/citypageweather-realtime/items' or 'bbox' not in q:
        return 404, None
    west, south, east, north = (float(v) for v in q['bbox'].split(','))
    return 200, {'type': 'FeatureCollection', 'features': [
        {'id': s['ec'], 'geometry': {'type': 'Point', 'coordinates': [s['lon'], s['lat']]},
         'properties': {'name': {'en': s['name'], 'fr': s['name']}}}
        for s in data['sites'] if 'ec' in s and west <= s['lon'] <= east and south <= s['lat'] <= north]}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def do_CONNECT(self):
        if self.path.rsplit(':', 1)[0] not in HOSTS:
            self.send_error(403)
            return
        self.send_response(200, 'Connection established')
        self.end_headers()
        # The requests that follow come over TLS on the same socket.
        self.connection = self.server.tls.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile('rb')
        self.wfile = socketserver._SocketWriter(self.connection)
        self.close_connection = False

    def do_GET(self):
        host = (self.headers.get('Host') or '').split(':')[0]
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        with open(SITES) as f:
            data = json.load(f)
        try:
            if host == 'api.met.no':
                status, body = met(data, q) if url.path == '/weatherapi/locationforecast/2.0/compact' else (404, None)
            else:
                status, body = {'api.weather.gov': nws, 'api.openweathermap.org': owm, 'api.weather.gc.ca': ec}[host](data, url.path, q)
        except (KeyError, ValueError, IndexError):
            status, body = 400, None
        payload = json.dumps(body if body is not None else {'status': status}).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/geo+json' if host == 'api.weather.gov' else 'application/json')
        self.send_header('Content-Length', str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def log_message(self, *args):
        pass


def main():
    folder = sys.argv[1]
    make_certificates(folder)
    server = ThreadingHTTPServer(('127.0.0.1', 0), Handler)
    server.daemon_threads = True
    server.tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    server.tls.load_cert_chain(os.path.join(folder, 'server.pem'), os.path.join(folder, 'server.key'))
    with open(os.path.join(folder, 'port.tmp'), 'w') as f:
        f.write(str(server.server_address[1]))
    os.rename(os.path.join(folder, 'port.tmp'), os.path.join(folder, 'port'))
    server.serve_forever()


if __name__ == '__main__':
    main()
