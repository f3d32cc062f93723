// Stand-in for the game server: not the real one. It serves the HTTP API and the Socket.IO events
// that the game's scripts in src/ use, with users from users.json and all state in memory.
// Settings: PORT (default 3000), ROUND_SECONDS (default 60); it listens on 127.0.0.1 only.
'use strict';

const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const { Server } = require('socket.io');

const HOST = '127.0.0.1';
const PORT = parseInt(process.env.PORT, 10) || 3000;
const ROUND_MS = (parseInt(process.env.ROUND_SECONDS, 10) || 60) * 1000;
const EXE_FILE = path.join(__dirname, 'updates', 'game.exe');
const LOGIN_ROLES = ['player', 'shop_owner'];
const MAX_FAILED_LOGINS = 5;

const users = JSON.parse(fs.readFileSync(path.join(__dirname, 'users.json'), 'utf8'));
const failedLogins = new Map(); // user id -> wrong passwords in a row
const tokens = new Map();       // access token -> user
const transfers = [];           // newest first
const pendingWins = [];         // unclaimed wins, newest first

const round2 = (x) => Math.round(x * 100) / 100;
const iso = (ms) => new Date(ms).toISOString();
const newToken = () => crypto.randomBytes(24).toString('hex');

// ---- Games, results and bet rules ----

const RED = new Set([1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36]);
const INNER_IMAGES = ['joker', 'star', 'diamond', 'heart'];
const range = (n) => Array.from({ length: n }, (_, i) => String(i));

function rouletteResult() {
  const raw = crypto.randomInt(38); // 0-36, 37 is "00"
  const n = raw === 37 ? 0 : raw;
  const inPlay = n >= 1; // 0 and 00 are neither even, odd, low nor high
  return {
    number: raw === 37 ? '00' : String(raw),
    rawNumber: raw,
    color: !inPlay ? 'green' : RED.has(n) ? 'red' : 'black',
    isEven: inPlay && n % 2 === 0,
    isOdd: inPlay && n % 2 === 1,
    isLow: inPlay && n <= 18,
    isHigh: inPlay && n >= 19,
    dozen: inPlay ? Math.ceil(n / 12) : 0,
    column: inPlay ? ((n - 1) % 3) + 1 : 0,
  };
}

function rouletteWins(type, value, r) {
  switch (type) {
    case 'number': return value === r.number;
    case 'color': return value === r.color;
    case 'even_odd': return value === 'even' ? r.isEven : r.isOdd;
    case 'high_low': return value === 'low' ? r.isLow : r.isHigh;
    case 'dozen': return Number(value) === r.dozen;
    case 'column': return Number(value) === r.column;
    default: return false;
  }
}

function funTargetResult() {
  const raw = crypto.randomInt(10);
  return { number: String(raw), rawNumber: raw, innerImage: INNER_IMAGES[crypto.randomInt(INNER_IMAGES.length)] };
}

const games = {
  roulette: {
    values: {
      number: range(37).concat('00'), color: ['red', 'black'], even_odd: ['even', 'odd'],
      high_low: ['low', 'high'], dozen: ['1', '2', '3'], column: ['1', '2', '3'],
    },
    pays: { number: 36, color: 2, even_odd: 2, high_low: 2, dozen: 3, column: 3 },
    draw: rouletteResult,
    wins: rouletteWins,
  },
  fun_target: {
    values: { number: range(10) },
    pays: { number: 9 },
    draw: funTargetResult,
    wins: (type, value, r) => type === 'number' && value === r.number,
  },
};

// ---- Rounds ----

let io;

function startRound(gameId, startMs) {
  const g = games[gameId];
  g.count = (g.count || 0) + 1;
  g.round = { id: crypto.randomUUID(), number: g.count, start: startMs, end: startMs + ROUND_MS, bets: [] };
  g.settled = g.settled || []; // last 10 settled rounds, newest first
  const r = g.round;
  // A timer may fire a little early, so it checks the clock and waits again if needed.
  const wait = () => {
    if (g.round !== r) return;
    if (Date.now() < r.end) g.timer = setTimeout(wait, r.end - Date.now());
    else settleDue(gameId);
  };
  clearTimeout(g.timer);
  g.timer = setTimeout(wait, Math.max(0, r.end - Date.now()));
  return r;
}

function timeRemaining(r) {
  return Math.max(0, Math.round((r.end - Date.now()) / 1000));
}

function sessionStart(gameId, r) {
  return {
    session_id: r.id, game_id: gameId, session_number: r.number, status: 'betting',
    betting_start_time: iso(r.start), betting_end_time: iso(r.end), time_remaining: timeRemaining(r),
  };
}

// Settles every round whose end time has passed and starts the next one without a gap.
function settleDue(gameId) {
  const g = games[gameId];
  while (Date.now() >= g.round.end) {
    const r = g.round;
    r.result = g.draw();
    r.completed_at = iso(Date.now());
    let totalBets = 0;
    let totalPayout = 0;
    const wonBy = new Map();
    for (const b of r.bets) {
      totalBets += b.amount;
      if (g.wins(b.bet_type, b.bet_value, r.result)) {
        b.status = 'won';
        b.payout_amount = round2(b.amount * b.payout_multiplier);
        totalPayout += b.payout_amount;
        wonBy.set(b.user_id, round2((wonBy.get(b.user_id) || 0) + b.payout_amount));
      } else {
        b.status = 'lost';
      }
    }
    for (const [userId, amount] of wonBy) {
      pendingWins.unshift({
        user_id: userId, game_id: gameId, session_id: r.id, session_number: String(r.number),
        win_amount: amount, result: r.result, bets: r.bets.filter((b) => b.user_id === userId),
      });
    }
    g.settled.unshift(r);
    g.settled.length = Math.min(g.settled.length, 10);
    const end = {
      session_id: r.id, result: r.result, total_bets: round2(totalBets),
      total_payout: round2(totalPayout), house_profit: round2(totalBets - totalPayout),
    };
    const next = startRound(gameId, r.end);
    if (io) {
      io.to(gameId).emit('result', end);
      io.to(gameId).emit('session-end', end);
      io.to(gameId).emit('session-start', sessionStart(gameId, next));
    }
  }
}

const betView = (b) => ({
  id: b.id, bet_type: b.bet_type, bet_value: b.bet_value, amount: b.amount,
  payout_multiplier: b.payout_multiplier, status: b.status, payout_amount: b.payout_amount,
});

function activeSession(gameId, user) {
  settleDue(gameId);
  const g = games[gameId];
  const r = g.round;
  const mine = r.bets.filter((b) => b.user_id === user.id);
  const last = g.settled[0];
  return {
    success: true,
    data: {
      session: {
        id: r.id, status: 'betting', time_remaining: timeRemaining(r),
        betting_start_time: iso(r.start), betting_end_time: iso(r.end),
      },
      recent_sessions: g.settled.map((s) => ({
        id: s.id, status: 'completed', result: s.result, created_at: iso(s.start), completed_at: s.completed_at,
        user_won: s.bets.some((b) => b.user_id === user.id && b.status === 'won'),
      })),
      previous_bets: last ? last.bets.filter((b) => b.user_id === user.id).map((b) => ({
        id: b.id, bet_type: b.bet_type, bet_value: b.bet_value, amount: b.amount,
        status: b.status, payout_amount: b.payout_amount,
      })) : [],
      pending_winnings: pendingWins.filter((p) => p.user_id === user.id && p.game_id === gameId).map((p) => ({
        session_id: p.session_id, session_number: p.session_number, win_amount: p.win_amount,
        result: p.result, bets: p.bets.map(betView),
      })),
      has_placed_bet: mine.length > 0,
      session_bets: mine.map(betView),
    },
  };
}

// Shared by POST /bet and the place-bet event. Returns {error} or {bets, total, balance}.
function placeBets(gameId, user, sessionId, items) {
  const g = games[gameId];
  settleDue(gameId);
  if (!sessionId || sessionId !== g.round.id) return { error: 'Betting is closed for this session' };
  if (!Array.isArray(items) || items.length === 0) return { error: 'No bets given' };
  let total = 0;
  for (const it of items) {
    const allowed = it && g.values[it.bet_type];
    if (!allowed || !allowed.includes(String(it.bet_value)) ||
        typeof it.amount !== 'number' || !Number.isFinite(it.amount) || it.amount <= 0) {
      return { error: 'Invalid bet' };
    }
    total += it.amount;
  }
  total = round2(total);
  if (total > user.balance) return { error: 'Insufficient balance' };
  user.balance = round2(user.balance - total);
  const bets = items.map((it) => ({
    id: crypto.randomUUID(), user_id: user.id, session_id: g.round.id, game_id: gameId,
    bet_type: it.bet_type, bet_value: String(it.bet_value), amount: it.amount,
    payout_multiplier: g.pays[it.bet_type], status: 'active', payout_amount: 0,
  }));
  g.round.bets.push(...bets);
  return { bets, total, balance: user.balance };
}

// ---- HTTP ----

function send(res, status, body, headers) {
  const text = JSON.stringify(body);
  res.writeHead(status, Object.assign({ 'Content-Type': 'application/json', 'Content-Length': Buffer.byteLength(text) }, headers));
  res.end(text);
}

const fail = (res, status, message) => send(res, status, { success: false, message });

function readBody(req) {
  return new Promise((resolve, reject) => {
    const chunks = [];
    req.on('data', (c) => chunks.push(c));
    req.on('end', () => {
      const text = Buffer.concat(chunks).toString('utf8').trim();
      try { resolve(text ? JSON.parse(text) : {}); } catch (e) { reject(e); }
    });
    req.on('error', reject);
  });
}

function userOf(req) {
  const auth = req.headers.authorization || '';
  const bearer = auth.startsWith('Bearer ') ? auth.slice(7).trim() : '';
  const cookie = (req.headers.cookie || '').split(';').map((c) => c.trim())
    .find((c) => c.startsWith('token='));
  return tokens.get(bearer) || (cookie && tokens.get(cookie.slice(6))) || null;
}

function login(res, body) {
  const { username, password, source } = body;
  if (!username || !password || !source) return fail(res, 400, 'Username, password and source are required');
  const user = users.find((u) => u.username === username);
  if (!user) return fail(res, 401, 'Invalid credentials');
  if (user.locked) return fail(res, 423, 'Account locked');
  if (user.password !== password) {
    const n = (failedLogins.get(user.id) || 0) + 1;
    failedLogins.set(user.id, n);
    if (n >= MAX_FAILED_LOGINS) user.locked = true;
    return fail(res, 401, 'Invalid credentials');
  }
  failedLogins.delete(user.id);
  if (!LOGIN_ROLES.includes(user.role)) return fail(res, 403, 'Unauthorized role');
  for (const s of io.of('/').sockets.values()) {
    if (s.data.user === user) {
      s.emit('user-logout', { reason: 'concurrent_login' });
      s.disconnect(true);
    }
  }
  const accessToken = newToken();
  tokens.set(accessToken, user);
  send(res, 200, { success: true, data: { accessToken, refreshToken: newToken() } },
    { 'Set-Cookie': `token=${accessToken}; Path=/; HttpOnly` });
}

function transfer(res, user, body) {
  const to = users.find((u) => u.id === String(body.to_user_id ?? ''));
  if (!to) return fail(res, 404, 'User not found');
  if (String(body.pin ?? '') !== to.pin) return fail(res, 400, 'Invalid PIN');
  const amount = body.amount;
  if (typeof amount !== 'number' || !Number.isFinite(amount) || amount <= 0) return fail(res, 400, 'Invalid amount');
  if (amount > user.balance) return fail(res, 422, 'Insufficient balance');
  user.balance = round2(user.balance - amount);
  to.balance = round2(to.balance + amount);
  const t = {
    transaction_id: 'TX' + String(transfers.length + 1).padStart(6, '0'), from_user_id: user.id, to_user_id: to.id,
    amount, description: String(body.description ?? ''), status: 'completed', created_at: iso(Date.now()),
  };
  transfers.unshift(t);
  send(res, 201, { message: `Transferred ${amount} points to ${to.username}`, status: 'completed', transaction_id: t.transaction_id });
}

async function handle(req, res) {
  const p = new URL(req.url, 'http://localhost').pathname;
  const m = req.method;

  if (p === '/main/game.exe' && (m === 'GET' || m === 'HEAD')) {
    const data = fs.readFileSync(EXE_FILE);
    const etag = '"' + crypto.createHash('sha1').update(data).digest('hex') + '"';
    res.writeHead(200, { 'Content-Type': 'application/octet-stream', 'Content-Length': data.length, ETag: etag });
    return res.end(m === 'HEAD' ? undefined : data);
  }

  let body = {};
  if (m === 'POST') {
    try { body = await readBody(req); } catch (e) { return fail(res, 400, 'Invalid JSON'); }
    if (!body || typeof body !== 'object') body = {};
  }

  if (p === '/api/auth/login' && m === 'POST') return login(res, body);
  if (!p.startsWith('/api/')) return fail(res, 404, 'Not found');

  const user = userOf(req);
  if (!user) return fail(res, 401, 'Unauthorized');

  if (p === '/api/player/balance' && m === 'GET') return send(res, 200, { success: true, data: { balance: user.balance } });

  if (p === '/api/transfer-requests') {
    if (m === 'POST') return transfer(res, user, body);
    if (m === 'GET') {
      const mine = transfers.filter((t) => t.from_user_id === user.id || t.to_user_id === user.id);
      return send(res, 200, { success: true, data: mine });
    }
  }

  const gm = p.match(/^\/api\/games\/([^/]+)\/(.+)$/);
  if (gm) {
    const gameId = decodeURIComponent(gm[1]);
    if (!games[gameId]) return fail(res, 404, 'Game not found');
    const rest = gm[2];
    if (rest === 'sessions/active' && m === 'GET') return send(res, 200, activeSession(gameId, user));
    if (rest === 'bet' && m === 'POST') {
      const r = placeBets(gameId, user, body.session_id, body.bets);
      if (r.error) return fail(res, 400, r.error);
      return send(res, 200, { success: true, data: { balance: r.balance, total_amount: r.total } });
    }
    const cm = rest.match(/^sessions\/([^/]+)\/claim$/);
    if (cm && m === 'POST') {
      const sessionId = decodeURIComponent(cm[1]);
      const i = pendingWins.findIndex((w) => w.user_id === user.id && w.game_id === gameId && w.session_id === sessionId);
      if (i < 0) return fail(res, 404, 'No pending winnings for this session');
      const [win] = pendingWins.splice(i, 1);
      user.balance = round2(user.balance + win.win_amount);
      return send(res, 200, { success: true, message: 'Winnings claimed', data: { total_claimed: win.win_amount, balance: user.balance } });
    }
  }
  fail(res, 404, 'Not found');
}

const server = http.createServer((req, res) => {
  handle(req, res).catch((e) => {
    console.error(e);
    if (!res.headersSent) fail(res, 500, 'Server error');
  });
});

// ---- Socket.IO ----

io = new Server(server);

io.use((socket, next) => {
  const user = tokens.get((socket.handshake.auth || {}).token);
  if (!user) return next(new Error('Unauthorized'));
  socket.data.user = user;
  next();
});

io.on('connection', (socket) => {
  const user = socket.data.user;

  socket.on('join-game', (data) => {
    const gameId = data && data.gameId;
    if (!games[gameId]) return socket.emit('error', { message: 'Game not found' });
    settleDue(gameId);
    socket.join(gameId);
    const r = games[gameId].round;
    socket.emit('session-state', {
      session_id: r.id, status: 'betting', time_remaining: timeRemaining(r),
      betting_start_time: iso(r.start), betting_end_time: iso(r.end), result: null,
      total_bets: round2(r.bets.reduce((sum, b) => sum + b.amount, 0)),
    });
  });

  socket.on('leave-game', (data) => {
    if (data && typeof data.gameId === 'string') socket.leave(data.gameId);
  });

  socket.on('place-bet', (data) => {
    const d = data || {};
    const gameId = Object.keys(games).find((id) => games[id].round.id === d.sessionId);
    if (!gameId) return socket.emit('bet-error', { message: 'Betting is closed for this session' });
    const r = placeBets(gameId, user, d.sessionId, [{ bet_type: d.type, bet_value: d.value, amount: d.amount }]);
    if (r.error) return socket.emit('bet-error', { message: r.error });
    socket.emit('bet-placed', { bet: r.bets[0], balance: r.balance });
  });
});

// Each second every game room gets the countdown of its round.
setInterval(() => {
  for (const gameId of Object.keys(games)) {
    settleDue(gameId);
    const r = games[gameId].round;
    io.to(gameId).emit('countdown', { session_id: r.id, time_remaining: timeRemaining(r) });
  }
}, 1000);

const now = Date.now();
for (const gameId of Object.keys(games)) startRound(gameId, now);

server.listen(PORT, HOST, () => {
  console.log(`Game server stand-in listening on http://${HOST}:${PORT} (rounds of ${ROUND_MS / 1000} s)`);
});
