var socket = new WebSocket("ws://127.0.0.1:9045/");
var cars = [];
var tracks = [];
var car = 0;
var track = 0;
var starting = false;

socket.onopen = function () {
    socket.send("event");
    socket.send("info");
};

socket.onmessage = function (e) {
    var colon = e.data.indexOf(":");
    var command = colon < 0 ? e.data : e.data.substring(0, colon);
    var argument = e.data.substring(colon + 1);
    if (command == "event") {
        var ev = JSON.parse(argument);
        cars = ev.cars;
        tracks = ev.tracks;
        show();
    } else if (command == "info") {
        var info = JSON.parse(argument);
        document.getElementById("player").textContent = info.firstname + " " + info.lastname;
        document.getElementById("info").textContent = "Laps: " + info.laps + ", best: " + laptime(info.best);
    } else if (command == "acactive") {
        starting = false;
        state("Race running");
    } else if (command == "acstopped") {
        state(starting ? "Starting ..." : "Ready");
    } else if (command == "cancel") {
        starting = false;
        state("Could not start, choose again");
    }
};

function laptime(ms) {
    if (ms == null) {
        return "-";
    }
    var seconds = (ms % 60000) / 1000;
    return Math.floor(ms / 60000) + ":" + (seconds < 10 ? "0" : "") + seconds.toFixed(3);
}

function state(text) {
    document.getElementById("state").textContent = text;
}

function list(id, items, selected, choose) {
    var ul = document.getElementById(id);
    ul.innerHTML = "";
    items.forEach(function (item, i) {
        var li = document.createElement("li");
        li.textContent = item.title;
        li.style.fontWeight = i == selected ? "bold" : "normal";
        li.onclick = function () {
            choose(i);
            show();
        };
        ul.appendChild(li);
    });
}

function show() {
    list("cars", cars, car, function (i) { car = i; });
    list("tracks", tracks, track, function (i) { track = i; });
}

function up() {
    car = (car + cars.length - 1) % cars.length;
    show();
}

function down() {
    car = (car + 1) % cars.length;
    show();
}

function left() {
    track = (track + tracks.length - 1) % tracks.length;
    show();
}

function right() {
    track = (track + 1) % tracks.length;
    show();
}

function start(source) {
    if (starting || cars.length == 0 || tracks.length == 0) {
        return;
    }
    starting = true;
    state("Starting ...");
    var c = cars[car];
    var t = tracks[track];
    socket.send("start:" + c.name + "|" + c.skin + "|" + t.name + "|" + t.layout);
}

function editplayer() {
    socket.send("logout");
}

function awake() {
    socket.send("info");
}
